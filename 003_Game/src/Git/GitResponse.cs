namespace Git {
    /// <summary>
    /// GitResponse
    /// A class used to represent the response of a run git command. It contains
    /// details of the command that was run (Command),
    /// the response code from the git command (ReturnCode),
    /// the output of the command (Output)
    /// and any error messages from the command (Error).
    /// </summary>
    public class GitResponse {
        public string Command;
        /// <summary>
        /// Exit code of the git command; git returns zero on success.
        /// </summary>
        public int ReturnCode;
        public string Output;
        public string Error;

        public GitResponse() {
        }
    }
}
