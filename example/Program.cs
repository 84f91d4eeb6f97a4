using Example;

var host = new PluginHost(Console.Out, Console.Error);
switch (args)
{
    case []:
        host.List();
        break;
    case ["window", var desktopFile, var handle]:
        host.Window(desktopFile, nint.Parse(handle));
        break;
    default:
        Console.Error.WriteLine("usage: [window <desktop.xml> <handle>]");
        return 2;
}

return 0;
