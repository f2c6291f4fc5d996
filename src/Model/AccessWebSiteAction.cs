/*
 * Describes a key action that opens a web address. It checks the address, builds two command
 * scripts from it, and can open the address directly on this machine. Each of the three builders
 * first calls isAddressValid. When that fails, it only writes a trace line and either returns
 * false or does nothing.
 */
using System;
using System.Linq;

namespace ObdaRia.Model
{
    public class AccessWebSiteAction : KeyAction
    {
        public AccessWebSiteAction(string name) : base(name)
        {
            KeyActionType = KeyAction.type_access_website;
            Name = Properties.Resource.ActionAcessWetsiteName;
            ParameterTitle = Properties.Resource.ActionAcessWetsiteParameterTitle;
            ParameterShowButton = false;
            ParameterHint = Properties.Resource.ActionAcessWetsiteParameterHint;
            ParameterShowCheckbox = false;
        }

        public bool isAddressValid()
        {
            // Null or empty is invalid, because the lifted comparison on a null length is false.
            // Otherwise any dot is enough, so "example.com" passes and "localhost" fails.
            return Parameter?.Length > 0 && Parameter.Contains('.');
        }

        public override bool ConstructConfigScript()
        {
            if (isAddressValid())
            {
                ClearScript();
                // The header line records action code 1 with the raw address, ahead of the
                // keystroke lines.
                InsertConfigScriptLine("ACT 1 " + Parameter);
                InsertConfigScriptLine("WINDOWS r");
                InsertConfigScriptLine("Delay 100");
                InsertConfigScriptLine("STRING " + Parameter);
                InsertConfigScriptLine("ENTER");
                PrintConfigScript();

                return true;
            }
            System.Diagnostics.Trace.WriteLine("invalid www ： " + Parameter);
            return false;
        }

        public override bool ConstructDeviceScript()
        {
            if (isAddressValid())
            {
                ClearDeviceScript();
                InsertDeviceScriptLine("WINDOWS r");
                InsertDeviceScriptLine("Delay 200");
                InsertDeviceScriptLine("STRING https://" + Parameter);
                InsertDeviceScriptLine("Delay 200");
                InsertDeviceScriptLine("ENTER");
                PrintDeviceScript();

                return true;
            }
            System.Diagnostics.Trace.WriteLine("invalid www ： " + Parameter);
            return false;
        }

        public override void Run()
        {
            if (isAddressValid())
            {
                System.Diagnostics.Trace.WriteLine("BROWSER ： " + Parameter);
                System.Diagnostics.Process.Start("explorer.exe", "http://" + Parameter);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("invalid www： " + Parameter);
            }


        }
    }
}
