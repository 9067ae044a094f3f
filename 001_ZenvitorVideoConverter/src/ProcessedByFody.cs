/*
 * Holds the Fody, Costura and AnotarLog4Net version strings as internal constants.
 */
#pragma warning disable 1591, 1572, 1573
internal class ProcessedByFody
{
    internal const string FodyVersion = "2.0.10";
    internal const string Costura = "1.5.0.0";
    internal const string AnotarLog4Net = "3.3.0";
}
#pragma warning restore 1591, 1572, 1573
