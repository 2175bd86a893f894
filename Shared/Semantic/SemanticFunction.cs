namespace Shared.Semantic
{
    /// <summary>
    /// The meaning of a semantic attribute (id, address part, POI field, ...), stored as a byte in
    /// a semantic database's metadata. The parts of the code name the same meaning differently:
    /// the names after the first block are aliases.
    /// </summary>
    public enum SemanticFunction
    {
        None = 0,
        ID,
        Address,
        Street,
        HouseNumber,
        HouseIndex,
        ZipCode,
        City,
        PoiName,
        PoiDescription,
        PoiCategory,
        PoiTarget,
        Emergency,
        Veranstaltung,
        parken,
        Thematic_DataOfTheParentObject,

        // the object's id, which joins the semantic and the basic database
        Id = ID,
        UNIQUEID = ID,
        GUID = ID,
        Identifies = ID,
        StreetName = Street,
        Housenumber = HouseNumber,
    }
}
