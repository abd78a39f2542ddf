/*
 * Parses CSV text into notification rows and looks rows up by id or by an inclusive id range.
 */
using System.Collections.Generic;
using FileHelpers;

public class NotificationData : ICSVReader
{
    private List<NotificationDataStruct> rows = new List<NotificationDataStruct>();

    public void ParseCSV(string data)
    {
        // Each parse replaces the earlier rows rather than adding to them.
        rows = new List<NotificationDataStruct>(new FileHelperEngine<NotificationDataStruct>().ReadString(data));
    }

    /// <summary>
    /// Rows whose id lies from startID to endID, both included.
    /// </summary>
    public List<NotificationDataStruct> GetFromIDRange(uint startID, uint endID)
    {
        return rows.FindAll(x => x.GetID() >= startID && x.GetID() <= endID);
    }

    public NotificationDataStruct GetFromId(uint id)
    {
        // Find gives null when no row has the id; with duplicate ids the first row wins.
        return rows.Find(x => x.GetID() == id);
    }
}
