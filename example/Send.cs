#:project ../src/Sender.csproj
using System;
using JSON.Email;

// dotnet run example/Send.cs -- host port ssl email password to subject body
Sender sender = new Sender(args[0], args[3], args[3], args[4], bool.Parse(args[2]), int.Parse(args[1]));
sender.Send(args[5], args[6], args[7]);
Console.WriteLine("Sent to " + args[5]);
