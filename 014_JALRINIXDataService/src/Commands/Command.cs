/*
 * Attribute that binds a command-line switch to a command class. It can also carry argument and
 * help text, a DependencyNeeds value (Full by default) and a ReplacedBy switch, as /createdb names
 * /createtables.
 */
using System;

namespace JALRINIX.DataService.Commands
{
    /// <summary>
    /// AllowMultiple lets one class answer to several switches, such as the -- and / forms used by
    /// the check commands.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    class Command : Attribute
    {
        public Command(
            string cmdLine,
            string cmdParameters = null,
            string cmdDescription = null,
            DependencyNeedsEnum dependencyNeeds = DependencyNeedsEnum.Full,
            string replacedBy = null
            )
        {
            Name = cmdLine;
            ArgumentInfo = cmdParameters;
            HelpText = cmdDescription;
            DependencyNeeds = dependencyNeeds;
            ReplacedBy = replacedBy;

        }

        public enum DependencyNeedsEnum
        {
            Full,
            None,
            Update,
            InternWCF
        }

        public string Name { get; }
        public string ArgumentInfo { get; }
        public string HelpText { get; }
        public DependencyNeedsEnum DependencyNeeds { get; }
        public string ReplacedBy { get; }

    }
}
