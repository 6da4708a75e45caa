// log4net reads its settings from the log4net.config shipped beside the add-in.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config")]
