using System;
using System.Runtime.InteropServices;
using System.Threading;

// Uso: dotnet run --project stubs/PkiStandIn -- <puerto> <carpeta>
using var standIn = new PkiStandIn.PkiStandIn(int.Parse(args[0]), args[1]);
Console.WriteLine("PkiStandIn en " + standIn.BaseUrl + ", certificados en " + args[1]);
var parar = new ManualResetEventSlim();
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; parar.Set(); });
using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, c => { c.Cancel = true; parar.Set(); });
parar.Wait();
