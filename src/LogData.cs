/*
 * Keeps a serializable list of timestamped log entries, saved and loaded through
 * Toolkit.Serializable under ".log". Loading falls back to an empty list on any failure.
 */
using System;
using System.Collections.Generic;

namespace prirolor
{
    public class LogData : Toolkit.Serializable, ICloneable
    {
        public List<LogDataItem> Items = new List<LogDataItem>();


        public void Serialize()
        {
            Serialize(".log");
        }

        public static LogData Deserialize()
        {
            try
            {
                return Toolkit.Serializable.Deserialize<LogData>(".log");
            }
            catch
            {
                return new LogData();
            }
        }

        public LogData Clone()
        {
            // MemberwiseClone alone would leave both objects sharing one Items list, so Items is
            // reassigned on the clone afterwards.
            LogData clone = (LogData)MemberwiseClone();
            clone.Items = Toolkit.Utility.Clone(Items);
            return clone;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }

    [Serializable]
    public enum LogDataItemType
    {
        Information,
        Warning
    }

    [Serializable]
    public class LogDataItem : ICloneable
    {
        public DateTime DateTime;
        public LogDataItemType Type;
        public string Message;
        public string DebugInfo;

        /// <summary>
        /// Leaves DateTime at its default value and both strings null.
        /// </summary>
        public LogDataItem()
        {
        }

        public LogDataItem(LogDataItemType type, string message, string debugInfo)
        {
            // Stamps the entry with the local time at creation.
            DateTime = DateTime.Now;
            Type = type;
            Message = message;
            DebugInfo = debugInfo;
        }

        /// <summary>
        /// Every field is a value type or an immutable string, so a shallow copy does not change
        /// when the original's fields are reassigned.
        /// </summary>
        public LogDataItem Clone()
        {
            return (LogDataItem)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
