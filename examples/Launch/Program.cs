// The host's part, as Android plays it: it creates MainActivity (with no saved state) and stops it
// when the user leaves the app (Enter, or the end of standard input).
using System;
using System.Threading;
using DorteLor.Droid;

var activity = new MainActivity();
activity.Create(null);
Console.WriteLine("DorteLor is running; press Enter to leave the app.");
Console.ReadLine();
activity.Stop();
// Android keeps the process a while after the activity stops, so that the started service's
// request can finish.
Thread.Sleep(2000);
