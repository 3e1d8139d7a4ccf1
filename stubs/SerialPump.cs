// Stand-in for the serial events that .NET raises on Windows and Mono on Linux never does: raises
// SerialPort.DataReceived for the port that the program's g.Hardware holds, each time on a new
// background thread, as Windows does on pool threads.
using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;

public static class SerialPump
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

    /// <summary>
    /// What the program's handler last threw. It still ends the thread, which ends the program unless the
    /// host's policy (a test host's) keeps it alive.
    /// </summary>
    public static Exception Thrown;

    [STAThread]
    public static void Main(string[] args)
    {
        Assembly program = Assembly.LoadFrom(args[0]);
        Watch(program);
        MethodInfo main = program.EntryPoint;
        main.Invoke(null, main.GetParameters().Length == 0 ? null : new object[] { args.Skip(1).ToArray() });
    }

    public static void Watch(Assembly program)
    {
        FieldInfo hardware = program.GetTypes().First(t => t.Name == "g").GetField("Hardware", Any);
        MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", Any, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
        object received = typeof(SerialDataReceivedEventArgs).GetConstructors(Any)[0].Invoke(new object[] { SerialData.Chars });
        new Thread(() =>
        {
            while (true)
            {
                Thread.Sleep(10);
                object driver = hardware.GetValue(null);
                FieldInfo field = driver == null ? null : driver.GetType().GetFields(Any).FirstOrDefault(f => f.FieldType == typeof(SerialPort));
                SerialPort port = field == null ? null : (SerialPort)field.GetValue(driver);
                try
                {
                    // A handler that waits on a message box holds up later data for 200 ms at most.
                    while (port != null && port.IsOpen && port.BytesToRead > 0)
                    {
                        Thread handler = new Thread(() =>
                        {
                            try { raise.Invoke(port, new[] { received }); }
                            catch (TargetInvocationException e) { Thrown = e.InnerException; throw; }
                        }) { IsBackground = true };
                        handler.Start();
                        handler.Join(200);
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("SerialPump: " + e.Message);
                }
            }
        }) { IsBackground = true }.Start();
    }
}
