/*
 * Starts program execution on the device, in NVM or RAM as StartInNvam selects, and returns the
 * interface's Success flag; Check always passes.
 */
using BSL_Tools;
using static BSL_Tools.AppComponents;

namespace BSL_Cmd.Actions
{
    public class ActionRun : Action
    {
        /// <summary>
        /// True selects NVM, false selects RAM.
        /// </summary>
        public bool StartInNvam { get; set; }

        public override bool Execute()
        {
            if (!Enabled)
            {
                return true;
            }

            if (!Action.IsQuite)
            { 
                CommonDataViewModel.AddApplicationMessage("RUN", StartInNvam ? "in NVM" : "in RAM");
            }

            BslInterface.Run(StartInNvam);

            return BslInterface.Success;
        }

        public override bool Check()
        {
            return true;
        }
    }
}
