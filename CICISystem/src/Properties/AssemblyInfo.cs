// log4net reads its configuration from the log4net section of the program's config file and
// rereads it when the file changes.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
