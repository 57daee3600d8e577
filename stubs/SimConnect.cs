// Stand-in for the flight simulator's managed SimConnect library, which is Windows-only and served
// by no registry. It holds only the members that src/ calls: the session always opens, and each
// transmitted event is printed on standard output instead of reaching a simulator.
using System;
using System.Collections.Generic;
using System.Threading;

namespace LockheedMartin.Prepar3D.SimConnect
{
    /// <summary>
    /// Flags passed with a transmitted event; the stand-in accepts them and does not act on them.
    /// </summary>
    public enum SIMCONNECT_EVENT_FLAG
    {
        GROUPID_IS_PRIORITY
    }

    /// <summary>
    /// A client session with the simulator that maps client event ids to simulator events and
    /// prints every event it is sent.
    /// </summary>
    public class SimConnect
    {
        /// <summary>
        /// Object id that stands for the user's own aircraft.
        /// </summary>
        public const uint SIMCONNECT_OBJECT_ID_USER = 0;

        private readonly Dictionary<Enum, string> simEvents = new Dictionary<Enum, string>();

        /// <summary>
        /// Opens the session and prints one line naming the client that connected.
        /// </summary>
        public SimConnect(string name, IntPtr hWnd, uint userEventWin32, WaitHandle hEventHandle, uint configIndex)
        {
            Console.WriteLine("SimConnect: " + name + " connected");
        }

        /// <summary>
        /// Records the simulator event that a client event id stands for; mapping an id again
        /// replaces the earlier mapping.
        /// </summary>
        public void MapClientEventToSimEvent(Enum eventId, string simEventName)
        {
            simEvents[eventId] = simEventName;
        }

        /// <summary>
        /// Prints the simulator event the id is mapped to with its data, such as
        /// "ROTOR_BRAKE 1015", or an error line when the id was never mapped.
        /// </summary>
        public void TransmitClientEvent(uint objectId, Enum eventId, uint data, Enum groupId, SIMCONNECT_EVENT_FLAG flags)
        {
            string simEventName;
            if (simEvents.TryGetValue(eventId, out simEventName))
            {
                Console.WriteLine(simEventName + " " + data);
            }
            else
            {
                Console.Error.WriteLine("SimConnect: event " + eventId + " was never mapped");
            }
        }
    }
}
