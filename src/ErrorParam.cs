/*
 * Holds one reported print error and defines equality by job number, user ID and device ID only,
 * so set operations on error lists treat a repeat report with another description or response as
 * the same error.
 */
using ModelExtenderPlugin;

namespace NorviRix
{
    public class ErrorParam
    {
        public int JobNumber { get; private set; }
        public string UserID { get; private set; }
        public int DeviceID { get; private set; }
        public string Desc { get; private set; }
        public ResponseType Response { get; private set; }

        public ErrorParam(int jobNumber, string userID, int deviceID, string desc, ResponseType response)
        {
            UserID = userID;
            JobNumber = jobNumber;
            DeviceID = deviceID;
            Desc = desc;
            Response = response;
        }

        public static bool operator ==(ErrorParam a, ErrorParam b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // The casts to object keep these null tests from recursing into this operator; the
            // case where both are null already returned true above.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            if ((a.JobNumber != b.JobNumber) || (a.UserID != b.UserID) || (a.DeviceID != b.DeviceID))
            {
                return false;
            }

            return true;
        }

        public static bool operator !=(ErrorParam a, ErrorParam b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            ErrorParam objParam = obj as ErrorParam;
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
        /// Combines the same three fields that equality compares, as (DeviceID + JobNumber) ^ the
        /// hash of UserID, because + binds tighter than ^; equal errors therefore hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return DeviceID + JobNumber ^ UserID.GetHashCode();
        }
    }
}
