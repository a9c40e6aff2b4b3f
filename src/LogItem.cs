/*
 * Holds one printer event, either kept in memory or rebuilt from a Windows event log entry or
 * exported file; every value is set once by the constructor and is read-only afterwards.
 */
namespace NorviRix
{
  using System;
  /// ---------------------------------------------------------------------
  /// <summary>
  /// Record definition for the Printer Event Log Entries.
  /// </summary>
  public sealed class LogItem
  {
    /// <summary>
    /// These numbers are written as the event log category and cast back when entries are read, so
    /// renumbering them would misread entries already logged.
    /// </summary>
    public enum LogType
    {
      eNone = 0,
      eError = 1,
      eStatus = 2,
      ePromptUser = 3
    }
    public string PrinterName { get; private set; }
    public System.Diagnostics.EventLogEntryType Level { get; private set; }
    public LogItem.LogType Category { get; private set; }
    /// <summary>
    /// When an entry is read back from the live log, this is rebuilt from the entry's instance ID.
    /// </summary>
    public int DeviceID { get; private set; }
    public DateTime DateTime { get; private set; }
    public string Description { get; private set; }
    public string Cause { get; private set; }
    public string Resolution { get; private set; }
    public LogItem(string printerName, 
                   System.Diagnostics.EventLogEntryType eLevel,
                   LogItem.LogType eCategory,
                   int deviceID, 
                   System.DateTime dateTime, 
                   string description,
                   string cause,
                   string resolution)
    {
      this.PrinterName    = printerName;
      this.Level          = eLevel;
      this.Category       = eCategory;
      this.DeviceID       = deviceID;
      this.DateTime       = dateTime;
      this.Description    = description;
      this.Cause          = cause;
      this.Resolution     = resolution;
    }
    
    // Prevent instantiation without required data.
    private LogItem() { }
  }
}
