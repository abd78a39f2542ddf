/// <summary>
/// Contract for types that take CSV content as one string and parse it.
/// </summary>
public interface ICSVReader
{
    void ParseCSV(string data);
}
