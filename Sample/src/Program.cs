/*
 * Command-line driver that builds a CoreApi from ConfigClass values, turns every argument after
 * the first into a parameter, calls the CoreApi method named by the first argument, and prints the
 * returned JSON or the innermost exception message.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxriRia;
using Newtonsoft.Json.Linq;

namespace Sample
{
    class Program
    {
        static async Task Main(string[] args)
        {
            CoreApi api = new CoreApi(ConfigClass.AppId, new Credentials(ConfigClass.Username, ConfigClass.Password));
            Dictionary<String, Object> param = new Dictionary<String, Object>();
            try
            {
                // Starts at 1 because args[0] is the operation name, not a parameter.
                for (int i = 1; i < args.Length; i++)
                {
                    // Splits at the first '=', so "Message=a=b" gives key "Message" and value
                    // "a=b"; values stay strings, so "Limit=2" passes "2". An argument without '='
                    // makes IndexOf return -1, Substring throws, and the catch below prints that
                    // message.
                    int eq = args[i].IndexOf('=');
                    param[args[i].Substring(0, eq)] = args[i].Substring(eq + 1);
                }
                JToken result;
                // With no arguments the empty string falls to the default branch and prints the
                // usage line.
                switch (args.Length > 0 ? args[0] : "")
                {
                    case "GetDevices": result = await api.GetDevices(param); break;
                    case "GetAppTagFilters": result = await api.GetAppTagFilters(param); break;
                    case "GetPushMessages": result = await api.GetPushMessages(param); break;
                    case "GetPushMessagesByDevice": result = await api.GetPushMessagesByDevice(param); break;
                    case "DeletePushMessages": result = await api.DeletePushMessages(param); break;
                    case "SendPushMessage": result = await api.SendPushMessage(param); break;
                    case "SendPushMessageByDevice": result = await api.SendPushMessageByDevice(param); break;
                    default:
                        Console.WriteLine("Usage: Sample.exe GetDevices|GetAppTagFilters|GetPushMessages|GetPushMessagesByDevice|DeletePushMessages|SendPushMessage|SendPushMessageByDevice [Key=Value ...]");
                        return;
                }
                Console.WriteLine(result);
            }
            catch (Exception e)
            {
                // GetBaseException unwraps nested exceptions so only the innermost cause's message
                // is printed.
                Console.WriteLine(e.GetBaseException().Message);
            }
        }
    }
}
