/*
 * Describes a key action for closing a program. Its parameter is an executable path picked through
 * a button, and it builds its config script only when that path is non-empty.
 */
namespace ObdaRia.Model
{
    public class CloseAppAction : KeyAction
    {
        public CloseAppAction(string name) : base(name)
        {
            Name = "关闭程序";
            ParameterTitle = "可执行文件地址";
            ParameterShowButton = true;
            ParameterButtonContent = "选择程序";
        }

        public bool isAddressValid()
        {
            return Parameter?.Length > 0 ;
        }

        public override bool ConstructConfigScript()
        {
            if (isAddressValid())
            {
                ClearScript();
                // The header uses action code 2, and the following lines type the path after a
                // WINDOWS key line.
                InsertConfigScriptLine("ACT 2 " + Parameter);
                InsertConfigScriptLine("WINDOWS");
                InsertConfigScriptLine("Delay 100");
                InsertConfigScriptLine("STRING " + Parameter);
                InsertConfigScriptLine("ENTER");
                PrintConfigScript();

                return true;
            }
            System.Diagnostics.Trace.WriteLine("invalid app name ： " + Parameter);
            return false;
        }
    }
}
