/// <summary>
/// Record types of the XlTable format the terminal pokes over DDE; the upper-case names are the
/// same types as the depth handler names them.
/// </summary>
internal enum RecordType : short
{
    Double = 1, String = 2, Bit = 3, Error = 4, Blank = 5, Int = 6, JsonDocument = 7, Table = 16,
    DOUBLETYPE = Double, SZTYPE = String, BOOLTYPE = Bit, CUSTOM_ERR_EX = Error, SHORTTYPE = Blank, LTYPE = Int, USHORTTYPE = JsonDocument, CONNECTION_RESERVED = Table
}
