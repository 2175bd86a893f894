/*
 * Holds a building's string Id, variant number and model URL as a triple, given directly or copied
 * out of a BuildingId; ToString returns only the Id string.
 */
using System.Drawing;
using MelnoNo.BasicRuntime.Loader;
using Shared.Classes;
using Point = System.Drawing.Point;

namespace MelnoNo.BasicRuntime.Domain
{
    public class BuildingStringOnVariant : Triple<string, int, Shared.CCF3.ModelUrl>
    {
        public BuildingStringOnVariant(string id, int iVariant,Shared.CCF3.ModelUrl url) : base(id, iVariant, url) { }
        public BuildingStringOnVariant(BuildingId bId) : base(bId.Id, bId.ParentId.Variant, bId.Url) { }
        public override string ToString()
        {
            return value1;
        }
    }
}
