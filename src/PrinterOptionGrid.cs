/*
 * Holds one printer's on/off options, grouped in the property grid by Category. ModelExtender
 * reads and writes every public property by reflection under the key "printer:PropertyName"; a
 * printer never saved gets each option on.
 */
using System.ComponentModel;

namespace NorviRix
{
    /// <summary>
    /// The logging and alert options of one printer, as the configuration window's property grid
    /// shows them.
    /// </summary>
    public class PrinterOptionGrid
    {
        /// <summary>
        /// Renaming a property changes its stored key, so its saved value reads as on again. Every
        /// property must be bool, since loading sets it from Convert.ToBoolean.
        /// </summary>
        [Category("Logging"), Description("Log device errors to the system event log.")]
        public bool LogError { get; set; }

        [Category("Logging"), Description("Log device warnings to the system event log.")]
        public bool LogWarning { get; set; }

        [Category("Logging"), Description("Log information and user prompts to the system event log.")]
        public bool LogInformation { get; set; }

        [Category("Logging"), Description("Poll and track the printer's print jobs.")]
        public bool LogPrintJobs { get; set; }

        [Category("Alerts"), Description("Show a desktop alert for device errors.")]
        public bool AlertError { get; set; }

        [Category("Alerts"), Description("Show a desktop alert for device warnings.")]
        public bool AlertWarning { get; set; }

        [Category("Alerts"), Description("Show a desktop alert for information and unanswered user prompts.")]
        public bool AlertInformation { get; set; }

        [Category("Alerts"), Description("Show a desktop alert when the printer asks for a password.")]
        public bool AlertPassword { get; set; }
    }
}
