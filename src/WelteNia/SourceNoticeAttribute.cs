/*
 * Attaches one read-only notice string to any code element; derived types and overriding members
 * don't inherit it.
 */
using System;


namespace WelteNia
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    internal sealed class SourceNoticeAttribute : Attribute
    {
        public SourceNoticeAttribute(string notice)
        {
            Notice = notice;
        }

        public string Notice { get; }
    }
}
