/*
 * Keeps the layer selector's three option flags, its group tree and four node-state maps keyed by
 * node path. XmlSerializer cannot write a Dictionary, so each map carries XmlIgnore and is written
 * through an array property of NodeState entries instead. That property's getter builds the array
 * from the map, and its setter rebuilds the map when a project is read. ToolSettings.Equals
 * compares the written XML, and the entries are written in each map's enumeration order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CityViewer.XML.Tools
{
    /// <summary>
    /// Settings of the layer selector: its groups and which tree nodes are expanded or checked
    /// (by node path). The dictionaries are stored as lists of entries.
    /// </summary>
    [Serializable]
    public class LayerSelectorSettings : ToolSettings
    {
        /// <summary>One stored entry of a node state dictionary.</summary>
        [Serializable]
        public class NodeState
        {
            [XmlAttribute]
            public string Key { get; set; }

            [XmlAttribute]
            public bool Value { get; set; }
        }

        public LayerSelectorSettings()
        {
        }

        public LayerSelectorSettings(string className)
            : base(className)
        {
        }

        public bool ShowExpertOptions { get; set; }

        public bool ShowGroupOptions { get; set; }

        public bool ShowVariantOptions { get; set; }

        public List<GroupNodeInfo> Groups { get; set; } = new List<GroupNodeInfo>();

        /// <summary>
        /// Null until something sets it. ToEntries turns null into a null array, so a null map
        /// writes no TreeState element and reloads as null rather than as an empty map.
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, bool> TreeState { get; set; }

        [XmlIgnore]
        public Dictionary<string, bool> TreeStateChecked { get; set; }

        [XmlIgnore]
        public Dictionary<string, bool> TreeStateGroup { get; set; }

        [XmlIgnore]
        public Dictionary<string, bool> TreeStateGroupChecked { get; set; }

        /// <summary>
        /// On reading, XmlSerializer hands the whole array to this setter, so the map is replaced,
        /// not merged into the one already present.
        /// </summary>
        [XmlArray("TreeState")]
        public NodeState[] TreeStateEntries
        {
            get { return ToEntries(TreeState); }
            set { TreeState = FromEntries(value); }
        }

        [XmlArray("TreeStateChecked")]
        public NodeState[] TreeStateCheckedEntries
        {
            get { return ToEntries(TreeStateChecked); }
            set { TreeStateChecked = FromEntries(value); }
        }

        [XmlArray("TreeStateGroup")]
        public NodeState[] TreeStateGroupEntries
        {
            get { return ToEntries(TreeStateGroup); }
            set { TreeStateGroup = FromEntries(value); }
        }

        [XmlArray("TreeStateGroupChecked")]
        public NodeState[] TreeStateGroupCheckedEntries
        {
            get { return ToEntries(TreeStateGroupChecked); }
            set { TreeStateGroupChecked = FromEntries(value); }
        }

        /// <summary>
        /// Copies each pair in the dictionary's enumeration order; for example, {"A/B": true}
        /// becomes one NodeState with Key "A/B" and Value true.
        /// </summary>
        private static NodeState[] ToEntries(Dictionary<string, bool> dic)
        {
            return dic == null ? null : dic.Select(kvp => new NodeState { Key = kvp.Key, Value = kvp.Value }).ToArray();
        }

        private static Dictionary<string, bool> FromEntries(NodeState[] entries)
        {
            if (entries == null)
                return null;
            Dictionary<string, bool> dic = new Dictionary<string, bool>();
            // A later entry overwrites an earlier one with the same key, so stored duplicates do
            // not throw: [("A", true), ("A", false)] gives {"A": false}. An entry whose Key
            // attribute is missing has a null Key, which the indexer rejects.
            foreach (NodeState e in entries)
                dic[e.Key] = e.Value;
            return dic;
        }
    }
}
