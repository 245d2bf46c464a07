/*
 * Runs the program's non-public Main in this process with chosen arguments and checks its exit
 * code and its console text. Printed captures both output streams into one buffer, and Start wraps
 * a reflection call to Main in it.
 */
using System;
using System.IO;
using System.Reflection;
using TALLENEX.Applications.StruWalker.Controls;
using Xunit;

namespace StruWalker.Tests
{
    public class StartTests
    {
        /// <summary>
        /// What the action printed on both consoles.
        /// </summary>
        internal static string Printed(Action action)
        {
            // Both streams are redirected into the same writer, so the result interleaves normal
            // and error text in the order it was written.
            TextWriter console = Console.Out, errors = Console.Error;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            Console.SetError(writer);
            try
            {
                action();
            }
            finally
            {
                // Restored in finally so that a throwing action does not leave later code writing
                // into this buffer.
                Console.SetOut(console);
                Console.SetError(errors);
            }
            return writer.ToString();
        }

        /// <summary>
        /// Runs the start with the arguments; gives its exit code and what it printed on both consoles.
        /// </summary>
        static int Start(out string output, params string[] args)
        {
            int exitCode = 0;
            // The argument array is wrapped in an object[] so that Invoke passes it as Main's
            // single string[] parameter instead of spreading it. The int cast expects Main to
            // return an exit code.
            output = Printed(() => exitCode = (int)typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args }));
            return exitCode;
        }

        [Fact]
        public void Start_CountsVrmlEntitiesByTheirBodyType_AndReportsWrongArgumentsAndExportErrors()
        {
            string output;
            // With a scale of 1 the run exits with 0 and prints the entity count split by body
            // type.
            Assert.Equal(0, Start(out output, "vrml", "data/frame.wrl", "data/frame.html", "1"));
            Assert.Contains("entities: 4 (Member 1, Fitting 2, Plate 1)", output);

            // Leaving out the scale gives exit code 2 and the usage text.
            Assert.Equal(2, Start(out output, "vrml", "data/frame.wrl", "data/frame.html"));
            Assert.StartsWith("usage: ", output);
            // A number with a decimal comma is refused, also with exit code 2.
            Assert.Equal(2, Start(out output, "vrml", "data/frame.wrl", "data/frame.html", "25,4"));
            Assert.Contains("error: SCALE is not a number: 25,4", output);

            // A fresh GUID folder under the temp path does not exist, so the export cannot write
            // its file.
            string missingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "frame.strumx");
            // A failing export gives exit code 1 and an error line, and no completion message.
            Assert.Equal(1, Start(out output, "bsw", "data/frame.bsw", "--export-strumx", missingFolder));
            Assert.Contains("error: ", output);
            Assert.DoesNotContain("strumx export done", output);
        }
    }
}
