/*
 * Holds the state of one tag: its identity and description text, a current value with the value
 * before it, and several flags, counters, limits and unsigned time fields. Every property is a
 * plain get and set over its field with no checks, so callers can store any value. setValue is the
 * only member with logic, and it ties the value, its predecessor and the update count together.
 * Nothing here evaluates the alarm limits or the time fields; that is left to the code that uses
 * them.
 */
namespace TALDAREN
{
    class CTag
    {
        private int m_nID;
        private string m_strName = "";
        private string m_Dese = "";
        private short m_nType;
        private double m_dbValue;
        /// <summary>
        /// Previous value; setValue moves the current value here before storing the new one.
        /// </summary>
        private double m_dbLastValue;
        private int m_nOffset;
        private bool m_bPacket;
        private uint m_nLastInsertTime;
        private uint m_nNextInsertTime;
        private short m_bAlarm;
        /// <summary>
        /// Raised only by setValue; the NUpdateCount setter can overwrite or reset it.
        /// </summary>
        private uint m_nUpdateCount;
        private uint m_nAlarmCount;
        /// <summary>
        /// Stored only: no member here compares DbValue with these limits or sets BAlarm or
        /// NAlarmCount from them.
        /// </summary>
        private double m_dbAlarmUpper;
        private double m_dbAlarmLower;

        public int NID
        {
            get
            {
                return m_nID;
            }
            set
            {
                m_nID = value;
            }
        }

        public string StrName
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }
        public string Dese
        {
            get
            {
                return m_Dese;
            }
            set
            {
                m_Dese = value;
            }
        }
        public short NType
        {
            get
            {
                return m_nType;
            }
            set
            {
                m_nType = value;
            }
        }
        
        /// <summary>
        /// Assigning here replaces the value without touching DbLastValue or the update count;
        /// setValue keeps both.
        /// </summary>
        public double DbValue
        {
            get
            {
                return m_dbValue;
            }
            set
            {
                m_dbValue = value;
            }
        }

        public double DbLastValue
        {
            get
            {
                return m_dbLastValue;
            }
            set
            {
                m_dbLastValue = value;
            }
        }
        public int NOffset
        {
            get
            {
                return m_nOffset;
            }
            set
            {
                m_nOffset = value;
            }
        }
        public bool BPacket
        {
            get
            {
                return m_bPacket;
            }
            set
            {
                m_bPacket = value;
            }
        }
        /// <summary>
        /// The step order keeps one value of history, because the old value is copied to
        /// m_dbLastValue before m_dbValue is overwritten. For example, setValue(5) then setValue(7)
        /// on a fresh tag leave DbValue 7, DbLastValue 5 and NUpdateCount 2.
        /// </summary>
        public void setValue(double dbValue)
        {
            m_nUpdateCount++;

            m_dbLastValue = m_dbValue;
            m_dbValue = dbValue;
        }
        public uint NLastInsertTime
        {
            get
            {
                return m_nLastInsertTime;
            }
            set
            {
                m_nLastInsertTime = value;
            }
        }
        public uint NNextInsertTime
        {
            get
            {
                return m_nNextInsertTime;
            }
            set
            {
                m_nNextInsertTime = value;
            }
        }
        public short BAlarm
        {
            get
            {
                return m_bAlarm;
            }
            set
            {
                m_bAlarm = value;
            }
        }
        public uint NAlarmCount
        {
            get
            {
                return m_nAlarmCount;
            }
            set
            {
                m_nAlarmCount = value;
            }
        }
        public uint NUpdateCount
        {
            get
            {
                return m_nUpdateCount;
            }
            set
            {
                m_nUpdateCount = value;
            }
        }
        public double DbAlarmUpper
        {
            get
            {
                return m_dbAlarmUpper;
            }
            set
            {
                m_dbAlarmUpper = value;
            }
        }
        public double DbAlarmLower
        {
            get
            {
                return m_dbAlarmLower;
            }
            set
            {
                m_dbAlarmLower = value;
            }
        }
    }
}
