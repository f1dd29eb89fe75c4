/// <summary>
/// Holds achievement identifiers as const strings, one per achievement; as constants, their values
/// are copied into referencing code when it compiles.
/// </summary>
public static class GPGSIds
{
    public const string achievement_geo_maniac = "ACHIEVEMENT_ID_GEO_MANIAC";
    public const string achievement_boom_boom = "ACHIEVEMENT_ID_BOOM_BOOM";
    public const string achievement_sodaddict = "ACHIEVEMENT_ID_SODADDICT";
    public const string achievement_big_is_beautiful = "ACHIEVEMENT_ID_BIG_IS_BEAUTIFUL";
    public const string achievement_clean_as_a_new_pin = "ACHIEVEMENT_ID_CLEAN_AS_A_NEW_PIN";

}
