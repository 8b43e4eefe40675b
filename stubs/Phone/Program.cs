// Stand-in of the phone: starts the app in the device folder given as the first argument and
// takes commands on standard input, one a line.
if (args.Length != 1)
{
    Console.Error.WriteLine("usage: Phone DEVICE_FOLDER");
    return 2;
}

var phone = new Phone.Phone(args[0]);
phone.Start();
Console.Write("> ");
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.Trim().Length > 0)
    {
        Console.Write(phone.Run(line));
    }

    Console.Write("> ");
}

// Lets what the main thread is doing (such as writing preferences) finish before the phone is off.
phone.Loop.Invoke(() => { });
return 0;
