/*
 * Groups semantic metadata by string form with any suffix after the last '@' removed, so entries
 * differing only in that suffix share one group. Groups appear in the list in the order they are
 * first seen. A group's ValueType and Description come from its first entry.
 */
using System;
using System.Collections.Generic;

namespace MelnoNo.BasicRuntime.Semantic
{
    public class SameMetadataList
    {
        public readonly string Name;
        public readonly List<SemanticMetadata> List;




        public static List<SameMetadataList> CombineMetas(IEnumerable<SemanticMetadata> metas)
        {
            var result = new Dictionary<string, SameMetadataList>();
            var list = new List<SameMetadataList>();
            foreach (var meta in metas)
            {
                var name = meta.ToString();
                // Example: "Height@2" and "Height@3" both group under "Height"; a name without '@'
                // stays whole.
                var pos = name.LastIndexOf('@');
                if (pos != -1)
                    name = name.Substring(0, pos);

                SameMetadataList md;
                if (!result.TryGetValue(name, out md))
                {
                    result[name] = md = new SameMetadataList(name);
                    list.Add(md);
                }
                else
                    if (!result.TryGetValue(meta.ToString(), out var md2))
                    {
                        // On a mismatch, the base-name group is rekeyed under its first entry's
                        // full name and moved to the list's end, keeping its entries. The new
                        // entry then opens a group under its own full name.
                        if (md.List[0].ValueType != meta.ValueType)
                        {
                            result.Remove(name);
                            list.Remove(md);

                            var name2 = md.List[0].ToString();
                            var md3 = new SameMetadataList(name2);
                            md3.List.AddRange(md.List);
                            result[name2] = md3;
                            list.Add(md3);

                            name = meta.ToString();
                            result[name] = md = new SameMetadataList(name);
                            list.Add(md);
                        }
                    }
                    else md = md2;

                md.List.Add(meta);
            }
            return list;
        }

        public SameMetadataList(string name)
        {
            Name = name;
            List = new List<SemanticMetadata>();
        }

        /// <summary>
        /// Reads List[0], so it throws on an empty group; CombineMetas adds an entry to every group
        /// it creates.
        /// </summary>
        public Shared.Semantic.SemanticValueType ValueType { get { return List[0].ValueType; } }
        public string Description { get { return List[0].Description; } }

        public override string ToString()
        {
            return Name;
        }
    }
}
