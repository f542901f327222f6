/*
 * Builds the set of event situations a server should hold, and formats byte buffers as text for
 * logs. SituationsEnabledGenerator starts from the stored situations and repairs their IDs. It
 * then fills in per-history-type sub-situations for the four data kinds. Finally it appends any of
 * the eighteen known types, and their Secure twins, that are missing, numbering them after the
 * highest ID seen. BytesToStringReport turns a buffer into a hex line plus an optional printable
 * line. Both methods are static and share no state, so they can be called in any order.
 */
using Talrator.EvraBex.Common.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Talrator.EvraBex.Server.SDKDriver
{
    public class Utilities
    {
        #region Constants
        /// <summary>
        /// These strings are compared with a situation's EventType to decide what is missing, and
        /// with its Name to decide which entries get history sub-situations.
        /// </summary>
        public const string ALARM_TYPE_FIRE_ALARM = "Fire Alarm";
        public const string ALARM_TYPE_MUSTERALARM = "Muster Alarm";
        public const string ALARM_TYPE_LOOPTAMPERALARM = "Loop Tamper Alarm";
        public const string ALARM_TYPE_INTRUSIONALARM = "Intrusion Alarm";
        public const string ALARM_TYPE_INPUTPOINTALARM = "Input Point Alarm";
        public const string ALARM_TYPE_GUARDTOURALARM = "Guard Tour Alarm";
        public const string ALARM_TYPE_AVVIDEOLOSSALARM = "AV Video Loss Alarm";
        public const string ALARM_TYPE_AVSYSTEMALARM = "AV System Alarm";
        public const string ALARM_TYPE_AVMOTIONALARM = "AV Motion Alarm";
        public const string ALARM_TYPE_AVDRYCONTACTALARM = "AV Dry Contact Alarm";
        public const string ALARM_TYPE_AVBEHAVIORALARM = "AV Behavior Alarm";
        public const string ALARM_TYPE_AREAALARM = "Area Alarm";
        public const string ALARM_TYPE_ALARM = "Alarm";
        public const string ALARM_TYPE_AUDITMESSAGE = "Audit Message";
        public const string ALARM_TYPE_BADGEDATA = "Badge Data";
        public const string ALARM_TYPE_ELEVATORDATA = "Elevator Data";
        public const string ALARM_TYPE_TIMEOVERRIDEDATA = "Time Override Data";
        public const string ALARM_TYPE_REALTIMEDATA = "Real Time Data";
        #endregion

        /// <summary>
        /// Returns a new array with the stored entries first, in their order, followed by the added
        /// defaults. The stored entries are changed in place, so the caller's array also sees the
        /// new IDs and sub-situations. A null list yields only defaults, numbered from 1.
        /// </summary>
        public static ServerSettings.Situations[] SituationsEnabledGenerator(ServerSettings.Situations[] currentList)
        {
            List<ServerSettings.Situations> result = new List<ServerSettings.Situations>();

            // Holds EventType, not Name, of each stored entry; only the default-adding loop below
            // reads it.
            List<string> currentEventTypes = new List<string>();

            // Next ID to hand out, kept above every ID met so far. Example: stored IDs 0, 1, 5.
            // The 0 skips 1, which is held, and becomes 2, leaving newID at 3. The 5 then lifts
            // newID to 6, so the defaults start at 6.
            int newID = 1;

            if (currentList != null)
            {
                foreach (ServerSettings.Situations currentEvent in currentList)
                {
                    // IDs of zero or below are replaced as they are met, skipping the IDs that
                    // stored entries later in the list still hold.
                    if (currentEvent.ID <= 0)
                    {
                        while (currentList.Any(x => x.ID == newID)) newID++;
                        currentEvent.ID = newID++;
                    }

                    currentEventTypes.Add(currentEvent.EventType);

                    if (currentEvent.Name == ALARM_TYPE_REALTIMEDATA ||
                        currentEvent.Name == ALARM_TYPE_BADGEDATA ||
                        currentEvent.Name == ALARM_TYPE_TIMEOVERRIDEDATA ||
                        currentEvent.Name == ALARM_TYPE_ELEVATORDATA)
                    {
                        // Entries stored without sub-situations get an empty list before the fill.
                        if (currentEvent.SubSituations == null)
                        {
                            currentEvent.SubSituations = new List<ServerSettings.Situations>();
                        }

                        // Adds one sub-situation per HistoryTypes value whose numeric value is not
                        // already a sub-situation ID, so running this again adds no duplicates.
                        // Each is named from the enum text with underscores turned into spaces and
                        // gets Info severity.
                        foreach (BaseMessage.HistoryTypes historyType in Enum.GetValues(typeof(BaseMessage.HistoryTypes)))
                        {
                            if (currentEvent.SubSituations.FirstOrDefault(x => x.ID == (int)historyType) == null)
                            {
                                String historyTypeName = historyType.ToString().Replace("_", " ");
                                currentEvent.SubSituations.Add(new ServerSettings.Situations((int)historyType, historyTypeName, "JCI-P2000 External Device", historyTypeName, (int)ServerSettings.AlarmSeverities.Info, false, false));
                            }
                        }
                    }

                    result.Add(currentEvent);

                    if (currentEvent.ID >= newID)
                    {
                        newID = currentEvent.ID + 1;
                    }
                }
            }

            // The order of this array fixes the order and the IDs of the defaults appended below.
            string[] alarmTypes = {  ALARM_TYPE_FIRE_ALARM,
                                    ALARM_TYPE_MUSTERALARM , 
                                    ALARM_TYPE_LOOPTAMPERALARM, 
                                    ALARM_TYPE_INTRUSIONALARM, 
                                    ALARM_TYPE_INPUTPOINTALARM, 
                                    ALARM_TYPE_GUARDTOURALARM, 
                                    ALARM_TYPE_AVVIDEOLOSSALARM, 
                                    ALARM_TYPE_AVSYSTEMALARM, 
                                    ALARM_TYPE_AVMOTIONALARM, 
                                    ALARM_TYPE_AVDRYCONTACTALARM, 
                                    ALARM_TYPE_AVBEHAVIORALARM, 
                                    ALARM_TYPE_AREAALARM, 
                                    ALARM_TYPE_ALARM, 
                                    ALARM_TYPE_AUDITMESSAGE,
                                    ALARM_TYPE_BADGEDATA , 
                                    ALARM_TYPE_ELEVATORDATA , 
                                    ALARM_TYPE_TIMEOVERRIDEDATA , 
                                    ALARM_TYPE_REALTIMEDATA,
            };

            foreach (string alarmType in alarmTypes)
            {
                if (!currentEventTypes.Contains(alarmType))
                {
                    // Missing types get Critical severity, with the last two constructor flags
                    // false and true, against true and true for the Secure form below.
                    int id = newID++;
                    ServerSettings.Situations addedEvent = new ServerSettings.Situations(id, alarmType, "JCI-P2000 External Device", alarmType, (int)ServerSettings.AlarmSeverities.Critical, false, true);

                    // A newly added data type gets the same sub-situation fill as a stored one.
                    if (addedEvent.Name == ALARM_TYPE_REALTIMEDATA ||
                        addedEvent.Name == ALARM_TYPE_BADGEDATA ||
                        addedEvent.Name == ALARM_TYPE_TIMEOVERRIDEDATA ||
                        addedEvent.Name == ALARM_TYPE_ELEVATORDATA)
                    {
                        if (addedEvent.SubSituations == null)
                        {
                            addedEvent.SubSituations = new List<ServerSettings.Situations>();
                        }

                        foreach (BaseMessage.HistoryTypes historyType in Enum.GetValues(typeof(BaseMessage.HistoryTypes)))
                        {
                            if (addedEvent.SubSituations.FirstOrDefault(x => x.ID == (int)historyType) == null)
                            {
                                String historyTypeName = historyType.ToString().Replace("_", " ");
                                addedEvent.SubSituations.Add(new ServerSettings.Situations((int)historyType, historyTypeName, "JCI-P2000 External Device", historyTypeName, (int)ServerSettings.AlarmSeverities.Info, false, false));
                            }
                        }
                    }

                    result.Add(addedEvent);

                }

                // NOW ADD THE "ADMIN" Version of the event as well
                string adminAlarmType = alarmType + " Secure";
                // Only types ending in "Alarm" get a " Secure" twin: thirteen of the eighteen,
                // plain "Alarm" among them. This test runs even when the base type was already
                // stored, so a missing twin is added on its own.
                if (alarmType.EndsWith(ALARM_TYPE_ALARM) && !currentEventTypes.Contains(adminAlarmType))
                {
                    int id = newID++;
                    ServerSettings.Situations addedAdminEvent = new ServerSettings.Situations(id, adminAlarmType, "JCI-P2000 External Device", adminAlarmType, (int)ServerSettings.AlarmSeverities.Critical, true, true);
                    result.Add(addedAdminEvent);
                }
            }

            return result.ToArray();

        }

        /// <summary>
        /// Returns "" for null input; otherwise it reads the first length bytes, and length must
        /// not exceed bytes.Length. Example: bytes 0x0A, 0x41 with length 2 give "\n[a:41]
        /// \n[?A]".
        /// </summary>
        static public string BytesToStringReport(byte[] bytes, int length, bool includeStringValue = true)
        {
            if (bytes == null)
            {
                return "";
            }

            Encoding myEnc = new ASCIIEncoding();

            string outputString = "";
            string stringValue = "";
            if (bytes != null)
            {
                outputString += "\n[";
                for (int q = 0; q < length; q++)
                {
                    // Lowercase hex without zero padding, so 0x05 prints as 5; the colons keep the
                    // values apart.
                    outputString += bytes[q].ToString("x");
                    if (q < length - 1)
                    {
                        outputString += ":";
                    }

                    if (includeStringValue)
                    {
                        // NUL, line feed and carriage return become ? so the text part stays on
                        // one line. Other bytes are decoded one at a time as ASCII, which also
                        // shows bytes above 127 as ?.
                        if (bytes[q] == 0 || bytes[q] == 10 || bytes[q] == 13)
                        {
                            stringValue += "?";
                        }
                        else
                        {
                            stringValue += myEnc.GetString(bytes, q, 1);
                        }
                    }
                }
                outputString += "]";
                // With length 0 the result is just "\n[]", because an empty text part is left off.
                if (includeStringValue && stringValue != "")
                {
                    outputString += "  \n[" + stringValue + "]";
                }
            }

            return outputString;
        }
    }

    /// <summary>
    /// Event and Status take the default values 0 and 1.
    /// </summary>
    public enum PelcoDataType { Event, Status };
}
