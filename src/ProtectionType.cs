/*
 * Protection kinds, with None as zero and the others as 1, 2 and 3.
 */
using System.Xml.Serialization;
using BSL_Cmd.Actions;
using BSL_Tools;
using static BSL_Tools.AppComponents;
using BSL_Tools.Settings;

namespace Bsl_Cmd
{
    public enum ProtectionType 
    {
        None = 0,
        Read,
        Write,
        ReadWrite
    }
}
