// The start: does the device's part. It installs the app on the stand-in device, which launches it,
// and hands the device the touch commands typed on standard input, one a line.
using System;

new Android.Device(typeof(GartaNix.MainActivity).Assembly, Console.Out).Run(Console.In);
