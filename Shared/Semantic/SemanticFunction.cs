namespace Shared.Semantic
{
    /// <summary>
    /// The meaning of a semantic attribute (id, address part, POI field, ...).
    /// </summary>
    public enum SemanticFunction
    {
        None = 0,
        ID,
        Id,
        UNIQUEID,
        GUID,
        Identifies,
        Address,
        Street,
        StreetName,
        HouseNumber,
        Housenumber,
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
    }
}
