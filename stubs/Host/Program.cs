// Stand-in for the phone: starts the app and drives it with commands typed one a line on standard
// input, printing the shown screen after each.
using System;
using System.IO;
using ME.Host;

string properties = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ME.APP", "properties.json");
var phone = new Phone(properties, () => new ME.APP.App());
Console.Write(phone.Start());
string line;
while ((line = Console.ReadLine()) != null)
{
    if (line.Trim().Length == 0)
        continue;
    Console.WriteLine("> " + line.Trim());
    if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
        break;
    Console.Write(phone.Do(line));
}
phone.Quit();
