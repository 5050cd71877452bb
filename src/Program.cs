/*
 * Drives a communication automation object from the console. It opens a project file two
 * directories above the working directory, starts communication, then loops on key presses. Space
 * sends the "Hello World" sequence on channel "A", polls until comment text comes back or Esc is
 * pressed, and prints the communication window for "A"; Esc ends the program. After opening,
 * starting and sending, any nonzero error number is printed with its description, and the program
 * waits for Enter and exits.
 */
using System;

namespace ConsoleApplication1
{
	class Program
	{
        /// <summary>
        /// Any nonzero error number counts as failure and zero as success; all three error checks
        /// in Main rely on this.
        /// </summary>
        static bool gotAnError(DocklightAutomation.DL dlObj)
        {
            return dlObj.GetDocklightErrorNo() != 0;
        }

		static void Main(string[] args)
		{
            DocklightAutomation.DL dlObj = new DocklightAutomation.DL();

            // Get this number from the vendor. The order must match, do not exchange number and company name.
            dlObj.DllSetLicense("<LICENSE_NUMBER>", "Sample Trading Ltd");

            // Here the corresponding ptp project file, change the path given as necessary.
            string strProj = System.IO.Directory.GetCurrentDirectory() + @"\..\..\HelloWorld.ptp";

            // Open the project.
            System.Console.WriteLine("Opening Docklight project " + strProj);
            dlObj.OpenProject(strProj);
            if (gotAnError(dlObj))
            {
                System.Console.WriteLine("Error " + dlObj.GetDocklightErrorNo().ToString() +
                    " - " + dlObj.GetDocklightErrorDescription());
                // Waiting for Enter keeps the console open so the error can be read before Main
                // returns.
                System.Console.ReadLine();
                return;
            }
            System.Console.WriteLine();

            // Activate communication.
            dlObj.StartCommunication();
            if (gotAnError(dlObj))
            {
                System.Console.WriteLine("Error " + dlObj.GetDocklightErrorNo().ToString() +
                    " - " + dlObj.GetDocklightErrorDescription());
                System.Console.ReadLine();
                return;
            }

            // Enter command loop.
            ConsoleKeyInfo keypress;
            do
            {
                System.Console.WriteLine("----------------------------------------------------------");
                System.Console.WriteLine("Press space to send a \"Hello World\" sequence, Esc to exit.");
                System.Console.WriteLine("----------------------------------------------------------");

                // Passing true keeps the pressed key from being echoed to the console.
                keypress = System.Console.ReadKey(true);

                if (keypress.Key == ConsoleKey.Spacebar)
                {
                    // Send a sequence to bus number 'A', must match the string from the ptp project file.
                    dlObj.SendSequence("Hello World", "", "A");
                    dlObj.PumpCommData();
                    // The error number is read only after both the send and PumpCommData have run.
                    if (gotAnError(dlObj))
                    {
                        System.Console.WriteLine("Error " + dlObj.GetDocklightErrorNo().ToString() +
                            " - " + dlObj.GetDocklightErrorDescription());
                        System.Console.ReadLine();
                        return;
                    }
                    System.Console.WriteLine("Sequence sent. Waiting for response...");
                    System.Console.WriteLine();

                    // Wait for response, cancel when there is any, or on Esc.
                    bool responseReceived = false;
                    // Each pass pumps data, then reads the comments. A non-empty result ends the
                    // wait. Otherwise a pending key is read without blocking, so Esc can cancel,
                    // while any other key just keeps waiting.
                    while (!responseReceived && keypress.Key != ConsoleKey.Escape)
                    {
                        dlObj.PumpCommData();
                        String result = dlObj.GetReceiveComments();
                        if (!String.IsNullOrEmpty(result))
                        {
                            responseReceived = true;
                            System.Console.WriteLine(result);
                        }
                        else if (System.Console.KeyAvailable)
                        {
                            keypress = System.Console.ReadKey(true);
                        }
                    }

                    // Print original communication.
                    System.Console.WriteLine();
                    System.Console.WriteLine("Original communication:");
                    // This runs whether a response arrived or Esc cancelled the wait. After Esc,
                    // the outer loop condition also ends the program once the data is printed.
                    string strCommWnd = dlObj.GetCommWindowData("A");
                    System.Console.WriteLine(strCommWnd);
                }
            }
            while (keypress.Key != ConsoleKey.Escape);
		}
	}
}
