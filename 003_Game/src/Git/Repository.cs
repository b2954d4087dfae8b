/*
 * Runs the git executable as a child process for one local directory to clone, commit all tracked
 * changes and push. Each operation builds an argument string and goes through runGitCommand, which
 * waits for the process and returns its exit code, standard output and standard error in a
 * GitResponse. Clone runs without -C because the directory is passed as the clone destination; the
 * other commands use -C to run inside localDirectory.
 */
using System;
using System.Diagnostics;
using System.Text;

namespace Git
{
    /// <summary>
    /// Represents a Git repository
    /// </summary>
    public class Repository
    {
        public string localDirectory { get; private set; }

        public Repository(string directory) {
            this.localDirectory = directory;
        }

        /// <summary>
        /// Clones a remote Git repository locally
        /// </summary>
        /// <param name="target">The remote repository to clone from</param>
        /// <returns>Whether the clone succeeded</returns>
        public GitResponse Clone(string target) {
            return runGitCommand("clone", "-- " + quoteArgument(target) + " " + quoteArgument(localDirectory), true);
        }

        /// <summary>
        /// Commits all changes made to the repository.
        /// </summary>
        /// <param name="message">Commit message to use.</param>
        /// <returns>Whether the commit succeeded.</returns>
        public GitResponse Commit(string message) {
            // Escape backslashes and double quotes
            string escapedMessage = message.Replace("\\", "\\\\").Replace("\"", "\\\"");

            // The escaped text goes inside one double-quoted -m argument, after a fixed prefix
            // that includes the machine name.
            return runGitCommand("commit", "-a -m \"Automatted server data commit from " + Environment.MachineName + ": " + escapedMessage + "\"");
        }

        /// <summary>
        /// Pushes committed changes to the remote source.
        /// </summary>
        /// <returns>Whether the push succeeded</returns>
        public GitResponse Push() {
            return runGitCommand("push");
        }

        /// <summary>
        /// Quotes one argument by Windows command-line rules: backslashes stay literal unless a
        /// quote follows. Before a quote, a run of n backslashes becomes 2n+1 so the quote stays
        /// literal, and trailing backslashes are doubled so the closing quote still ends the
        /// argument. Example: a\"b becomes "a\\\"b", and C:\dir\ becomes "C:\dir\\". Null is quoted
        /// as an empty string.
        /// </summary>
        private static string quoteArgument(string value) {
            if (value == null)
                value = "";

            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value) {
                if (ch == '\\') {
                    backslashes++;
                    continue;
                }
                sb.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(ch);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        private GitResponse runGitCommand(string command, string arguments = "", bool currentDirectory = false) {
            var psi = new ProcessStartInfo("git.exe");
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.RedirectStandardError = true;
            psi.RedirectStandardOutput = true;
            psi.Arguments = command + " " + arguments;

            if (!currentDirectory)
                psi.Arguments = "-C " + quoteArgument(localDirectory) + " " + psi.Arguments;

            UnityEngine.Debug.Log(psi.Arguments);

            using (var process = Process.Start(psi)) {
                // Standard error is read asynchronously while standard output is read to the end,
                // so neither pipe can fill up and block the child process.
                var errorTask = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                string error = errorTask.Result;

                if (output.Length > 0)
                    UnityEngine.Debug.Log("OUTPUT: " + output);

                if (error.Length > 0)
                    UnityEngine.Debug.Log("ERROR: " + error);

                // Called after both streams reach end of file so that ExitCode is available.
                process.WaitForExit();
                return new GitResponse() { Command = command, ReturnCode = process.ExitCode, Output = output, Error = error };
            }
        }
    }
}
