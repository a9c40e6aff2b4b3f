/*
 * Holds one print job entry whose equality rests on job number and user ID alone; device ID,
 * description and response take no part, so the same job seen from two devices compares equal.
 */
using ModelExtenderPlugin;

namespace NorviRix
{
    public class JobParam
    {
        public int JobNumber { get; private set; }
        public string UserID { get; private set; }
        public int DeviceID { get; private set; }
        public string Desc { get; private set; }
        public ResponseType Response { get; private set; }

        public JobParam(int jobNumber, string userID, int deviceID, string desc, ResponseType response)
        {
            UserID = userID;
            JobNumber = jobNumber;
            DeviceID = deviceID;
            Desc = desc;
            Response = response;
        }

        public static bool operator ==(JobParam a, JobParam b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // The object casts keep the null test off the overloaded operator.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            // Two entries with job 5 for user a are equal even when their DeviceID or Desc differ.
            if ((a.JobNumber != b.JobNumber) || (a.UserID != b.UserID))
            {
                return false;
            }

            return true;
        }

        public static bool operator !=(JobParam a, JobParam b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            JobParam objParam = obj as JobParam;
            if ((object)objParam == null)
            {
                return false;
            }
            else
            {
                return (this == objParam);
            }
        }

        /// <summary>
        /// Hashes exactly the two compared fields, which keeps hashing consistent with == for
        /// Intersect and Except.
        /// </summary>
        public override int GetHashCode()
        {
            return JobNumber ^ UserID.GetHashCode();
        }
    }
}
