/*
 * Helpers over lists of sections: one finds the section already holding a command, the other finds
 * or creates the section for a command's type.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;

namespace Connecter.ViewModels
{
    ///<summary>
    ///</summary>
    public static class CommonCommandSectiionViewModelExtensions
    {
        ///<summary>
        ///</summary>
        ///<param name="mContextMenuItems"></param>
        ///<param name="command"></param>
        ///<typeparam name="TCommandContext"></typeparam>
        ///<returns></returns>
        public static CommandSectiionViewModel<TCommandContext> TryGetSectionVMForCommand<TCommandContext>(this IEnumerable<CommandSectiionViewModel<TCommandContext>> mContextMenuItems, ICommonCommand command) where TCommandContext : class
        {
            // Returns null when no section wraps the command by reference.
            return mContextMenuItems.FirstOrDefault(c => c.ContainsCommand(command));
        }

        ///<summary>
        ///</summary>
        ///<param name="mContextMenuItems"></param>
        ///<param name="command"></param>
        ///<typeparam name="TCommandContext"></typeparam>
        ///<returns></returns>
        public static CommandSectiionViewModel<TCommandContext> GetOrCreateSectionVMForCommand<TCommandContext>(this IList<CommandSectiionViewModel<TCommandContext>> mContextMenuItems, ICommonCommand command) where TCommandContext : class
        {
            // Sections are keyed by type: the first one whose SectionType equals the command's
            // CommandType is reused.
            CommandSectiionViewModel<TCommandContext> vm = mContextMenuItems.FirstOrDefault(v => v.SectionType == command.CommandType);

            if (vm == null)
            {
                // The new section is appended so later calls for the same type reuse it; it starts
                // empty, and the command is not added here.
                vm = CommandSectiionViewModel.Create<TCommandContext>(command.CommandType);
                mContextMenuItems.Add(vm);
            }
            return vm;
        }
    }
}
