/*
 * Tracks a progress percentage for a running migration and forwards messages to a callback that
 * can cancel it. Each Notify advances the percentage by Step and passes the message and the capped
 * value to ProcedureInfoCallback. A true return from the callback aborts the work by throwing
 * ZwMigrateAbortDistributingException.
 */
namespace WelroVex
{
    public class ProgressService
    {
        private DelegateCancelProcedure m_procedureCallback = null;
        DelegateMigrateDone m_delegateDone = null;
        int m_percentage = 0;
        int m_maxPercentage = 100;
        int m_step = 1;
        /// <summary>
        /// The constructor stores its values without the range checks that the property setters
        /// apply.
        /// </summary>
        public ProgressService(int prStart,int prEnd,int prStep, DelegateCancelProcedure canceller, DelegateMigrateDone delegateDone)
        {
            m_percentage = prStart;
            m_maxPercentage = prEnd;
            m_step = prStep;
            m_procedureCallback = canceller;
            m_delegateDone = delegateDone;
        }

        public DelegateCancelProcedure ProcedureInfoCallback
        {
            get
            {
                return m_procedureCallback;
            }
            set
            {
                m_procedureCallback = value;
            }
        }

        public DelegateMigrateDone ProcedureDoneCallback
        {
            get
            {
                return m_delegateDone;
            }
            set
            {
                m_delegateDone = value;
            }
        }

        public int MinPercentage
        {
            get
            {
                return m_percentage;
            }
            set
            {
                // Out-of-range values are ignored rather than clamped, so the old value stays.
                if (value >= 0 && value <= 100)
                    m_percentage = value;
            }
        }

        public int MaxPercentage
        {
            get
            {
                return m_maxPercentage;
            }
            set
            {
                if (value >= 0 && value <= 100)
                    m_maxPercentage = value;
            }
        }

        public int Step
        {
            get
            {
                return m_step;
            }
            set
            {
                // A step must be between 1 and 99.
                if (value > 0 && value < 100)
                    m_step = value;
            }
        }

        public int ProgressStep()
        {
            // The stored value keeps growing past the maximum; only the returned value is capped.
            // With start 10, end 30 and step 15, calls return 25, 30 and 30 while the field
            // reaches 55.
            m_percentage += Step;
            return  m_percentage > MaxPercentage ? MaxPercentage : m_percentage;
        }

        public void Notify(string msg)
        {
            if (ProcedureInfoCallback != null)
            {
                if (ProcedureInfoCallback(msg, ProgressStep(),false))
                    throw new ZwMigrateAbortDistributingException();
            }
        }
    }
}
