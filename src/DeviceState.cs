/*
 * Keeps a device's job and error lists between updates and reduces each new snapshot to its
 * difference from the previous one, matching items through their overridden Equals and
 * GetHashCode.
 */
using System.Collections.Generic;
using System.Linq;

namespace NorviRix
{
    public class DeviceState
    {
        private List<ErrorParam> _lstPrevError = new List<ErrorParam>();

        public List<JobParam> JobList { get; private set; }
        public List<JobParam> JobRemoveList { get; private set; }
        public List<ErrorParam> ErrorList { get; private set; }

        public DeviceState()
        {
            JobList = new List<JobParam>();
            ErrorList = new List<ErrorParam>();
        }

        public void UpdateJobStatus(List<JobParam> lstJobStatus)
        {
            var tempList = lstJobStatus.Intersect(JobList).ToList();
            // Jobs dropped since the last call: old {1/a, 2/a} and new {2/a, 3/b} give {1/a}. This
            // stays null until the first call.
            JobRemoveList = JobList.Except(tempList).ToList();
            JobList = lstJobStatus;
        }

        public void UpdatePrintError(List<ErrorParam> lstPrintError)
        {
            var tempList = lstPrintError.Intersect(_lstPrevError).ToList();
            // Only newly appeared errors are kept: previous {A, B} and new {B, C} give {C}.
            ErrorList = lstPrintError.Except(tempList).ToList();
            _lstPrevError = lstPrintError;
        }
    }
}
