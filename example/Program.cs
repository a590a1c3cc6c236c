// Does the host's part for the mapping-rule task: creates MappingRuleTasks as the host's create
// dialog does, and logs through the Logging part's appender as the host's log4net configuration names it.
namespace Example
{
    using System;
    using System.IO;
    using log4net;
    using log4net.Config;
    using umbraco;

    public static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Program));

        public static int Main(string[] args)
        {
            if (args.Length != 2 || (args[0] != "save" && args[0] != "delete"))
            {
                Console.Error.WriteLine("usage: Example.exe save \"providerId|providerName|groupId|groupName|claimType|claimValue\" | delete <rule id>");
                return 2;
            }

            XmlConfigurator.Configure(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config")));
            var task = new MappingRuleTasks { UserId = 0, Alias = args[1] };
            if (args[0] == "save")
            {
                task.Save();
                Console.WriteLine(task.ReturnUrl);
            }
            else
            {
                task.Delete();
            }

            Log.Info(args[0] + " " + args[1]);
            return 0;
        }
    }
}
