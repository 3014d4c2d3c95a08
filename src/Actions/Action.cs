/*
 * Base for each command-line action: a per-instance enable flag plus overridable Check and
 * Execute, which both return false unless a subclass overrides them. IsQuite is static, so it is
 * shared by all actions.
 */
namespace BSL_Cmd.Actions
{
    public class Action
    {
        #region protected properties

        protected bool Enabled;

        #endregion

        #region public properties

        public static bool IsQuite;

        public bool IsEnabled
        {
            get { return Enabled; }
            set { Enabled = value; }
        }

        #endregion

        #region public methods

        public virtual bool Execute()
        {
            return false;
        }

        public virtual bool Check()
        {
            return false;
        }

        #endregion
    }
}
