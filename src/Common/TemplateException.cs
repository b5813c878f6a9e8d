/*
 * Exception types for templates. TemplateVersionException records whether a template needs an
 * upgrade or came from a newer version, and Application.Run checks for the newer-version case to
 * choose its error message.
 */
using System;

namespace IISCrypto.Common
{
    public class TemplateException : Exception
    {
        public TemplateException() : base()
        {

        }

        public TemplateException(string message) : base(message)
        {

        }
    }

    public class TemplateVersionException : TemplateException
    {
        public enum VersionIssue
        {
            NeedsUpgrade,
            CreatedWithNewerVersion,
        }

        public VersionIssue issue;

        public VersionIssue Issue
        {
            get { return issue; }
        }

        public TemplateVersionException(VersionIssue issue) : base()
        {
            this.issue = issue;
        }
    }
}
