using System.Collections.Generic;

/// <summary>
/// Constants shared by the line switch scripts and view models.
/// </summary>
internal static class ConstantTable
{
    /// <summary>
    /// Keys are sparse: indexes such as 6, 8, 10 and 11 have no entry. Some entries carry two
    /// meanings on one value, so changing a value changes every use that shares it.
    /// </summary>
    private static readonly Dictionary<int, int> Constants = new Dictionary<int, int>
    {
        { 0, 1 },       // active level low byte; the first feature version
        { 1, 4 },       // polarity byte and block address; the feature version with level two
        { 2, 0 },       // active level high byte
        { 3, 2 },       // inactive level high byte
        { 4, 3 },       // inactive level low byte
        { 5, 100 },     // level maximum in percent
        { 7, 7 },       // 7-bit shift
        { 9, 9 },       // line switch memory bank
        { 12, 12 },     // level block length
        { 13, 127 },    // 7-bit mask
        { 19, 255 },    // fade time maximum
        { 20, 16383 },  // switch off delay maximum (two 7-bit bytes)
        { 26, 25650 },  // product properties memory bank
        { 27, 26 },     // level two enabled address
        { 28, 27 },     // level two delay time address
        { 29, 29 },     // level two value address
        { 30, 95 },     // default Note1HighVoltageMaxValue
        { 31, 80 },     // default high voltage level
        { 32, 16383 },  // level two delay time maximum
        { 33, 50 },     // level two maximum
    };

    /// <summary>
    /// Gets the constant at the given index.
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    internal static int Get(int index)
    {
        // An index with no entry throws KeyNotFoundException. There is no default value.
        return Constants[index];
    }
}
