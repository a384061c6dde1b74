using System;
using Ch.Elca.Iiop.Idl;

namespace SpaceTime.DataModel
{
    /**
     * Assignment is the name used in the Data Model to refer to a
     * schedule element.  Specifically, it encapsulates all the data
     * pertaining to the particulars of a scheduled event (but not
     * those of the event itself).
     */
    [Serializable]
    public struct Assignment
    {
        /**
         * The _eventName is the identifyier, in the Data Model,
         * of the event that is assigned.
         */
        public string _eventName;

        /**
         * The _roomName is the identifyier, in the Data Model,
         * of the room in which the Event is scheduled.
         */
        public string _roomName;

        /**
         * The time at which the event is scheduled to begin.
         */
        public int _startTime;

        /**
         * The duration of time allocated to this Event.
         */
        public int _duration;

        /**
         * Is the assignment of the Event to this room fixed?
         */
        public bool _roomFixed;

        /**
         * Is the assignment of the Event to this startTime fixed?
         */
        public bool _startTimeFixed;

        /**
         * Is the assignment of the Event to this duration fixed?
         */
        public bool _durationFixed;
    }
}
