using Connecter.Messaging;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using System.Windows.Media;

namespace Connecter.Model.Tags.ApplicationServices
{
    /// <summary>
    /// This action change tag color of tag(s). 
    /// </summary>
    class ChangeTagColorViewAction
    {
        private readonly ITagsManager mTagsManager;

        private readonly IMessageDialog mMessageDialog;

        private readonly IMessageMediator mMessageMediator;
        // items that color will be changed
        private readonly IEnumerable<ITag> mTags;

        /// <summary>
        /// Initializes a new instance of <see cref="ChangeTagColorViewAction"/>.
        /// </summary>
        /// <param name="tagsManager">Instance of <see cref="ITagsManager"/>.</param>
        /// <param name="messageDialog">Instance of <see cref="IMessageDialog"/>.</param>
        /// <param name="messageMediator">Instance of <see cref="IMessageMediator"/>.</param>
        /// <param name="prms">Parameters for action.</param>
        public ChangeTagColorViewAction(ITagsManager tagsManager, IMessageDialog messageDialog, IMessageMediator messageMediator, ChangeTagColorViewActionParams prms)
        {
            mTagsManager = tagsManager;
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;

            // The sequence is kept as given, not copied, and is enumerated again on every count
            // and update.
            mTags = prms.Tags;
        }

        /// <summary>
        /// Execute action.
        /// </summary>
        public void Execute()
        {
            // initial color is taken from selected tag
            Color? initialcolor;
            bool initialapplytochildrenvalue;
            GetDefaultColorSelectorValues(out initialcolor, out initialapplytochildrenvalue);

            // Both callbacks lead to ChangeColors, so each color pick and each toggle with a color
            // set writes to the tags again.
            var prm = new SelectColorMessage("SELECT TAG COLOR", "Apply to subtags", mTagsManager.DefaultTagColor, initialcolor, initialapplytochildrenvalue,
                OnSelectedColorChanged, OnApplyToSubfoldersChanged);
            mMessageMediator.SendMessage(prm);
        }


        /// <summary>
        /// Gives tag to be used as default source for select color dialog.
        /// </summary>
        /// <param name="color">Default color.</param>
        /// <param name="initialApplyToChildrenValue">Inital value for apply to children option.</param>
        private void GetDefaultColorSelectorValues(out Color? color, out bool initialApplyToChildrenValue)
        {
            // initial color is taken from selected tag
            color = null;
            initialApplyToChildrenValue = false;

            // if only one tag just take it as initial value
            
            if (mTags.Count() == 1)
            {
                // A lone tag with no color of its own and no coloring parent shows the manager's
                // default color.
                color = mTagsManager.DefaultTagColor;
                // get selected tag or one of its parents 
                var tag = mTags.First();
                if (tag.Color != null)
                {
                    // use a color from selected tag
                    color = tag.Color.Color;
                    initialApplyToChildrenValue = tag.Color.ApplyOnChildren;
                    return;
                }
                else
                {
                    // An uncolored tag shows the color it inherits from a parent that applies its
                    // color to children. Apply-to-children stays false because that setting
                    // belongs to the parent.
                    var parentTag = tag.GetParentColorWithApplyOnChildren();
                    // tag set with parent color, use it
                    if (parentTag != null)
                    {
                        color = parentTag.Color;
                    }
                }
            }
        }

        private void OnSelectedColorChanged(Color selectedColor, bool applyToChildren)
        {
            ChangeColors(selectedColor, applyToChildren);
        }

        /// <summary>
        /// The apply-to-subtags toggle can change before any color is picked. In that case there is
        /// nothing to apply.
        /// </summary>
        private void OnApplyToSubfoldersChanged(Color? selectedColor, bool applyToChildren)
        {
            if (selectedColor.HasValue)
            {
                ChangeColors(selectedColor.Value, applyToChildren);
            }
        }

        /// <summary>
        /// Async void, so nothing awaits this call and every failure must be caught here. Otherwise
        /// it would be raised on the calling context.
        /// </summary>
        private async void ChangeColors(Color color, bool applyToChildren)
        {
            var tagColor = new TagColor(color, applyToChildren);

            try
            {
                await this.ChangeColorCoreAsync(tagColor).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "exception while trying to change color for tags");
                this.mMessageDialog.ShowErrorAsync(ex, "Cloud not change color\nSomething when very wrong...");
            }
        }

        async Task ChangeColorCoreAsync(TagColor tagColor)
        {
            // The override question below can turn this off, but tagColor still keeps
            // ApplyOnChildren as the user chose it.
            var removeColorsFromChildren = tagColor.ApplyOnChildren;
            //// ask for confirmation if there's any children with color and we want to call apply recursive
            if (removeColorsFromChildren && this.mTags.Any(t => t.HasChildrenWithAssignedColor()))
            {
                var result = await this.mMessageDialog.ShowQuestionAsync("One or more subtags already have assigned color.\nWould you like to override using the current color?", "Override", "Cancel", false, "Cancel").ConfigureAwait(false);
                // Only an explicit No keeps the existing subtag colors. Any other result goes on
                // and overrides them.
                if (result == MessageDialogResult.No)
                {
                    removeColorsFromChildren = false;
                }
            }

            // Both the count and the later First() enumerate mTags again, so a lazy sequence is
            // evaluated once per call.
            if (this.mTags.Count() == 1)
            {
                await this.ChangeSingleTagColorAsync(this.mTags.First(), tagColor, removeColorsFromChildren).ConfigureAwait(false);
            }
            else
            {
                await this.ChangeMultipleTagsColorAsync(this.mTags, tagColor, removeColorsFromChildren).ConfigureAwait(false);
            }
        }

        async Task ChangeSingleTagColorAsync(ITag tag, TagColor tagColor, bool removeColorsFromChildren)
        {
            await mTagsManager.UpdateTagColorAsync(tag, tagColor, removeColorsFromChildren).ConfigureAwait(false);
        }

        async Task ChangeMultipleTagsColorAsync(IEnumerable<ITag> tags, TagColor tagColor, bool removeColorsFromChildren)
        {
            // Every tag gets its own update and they all run together. The failures come back as a
            // collection, so one failing tag does not stop the others.
            var exceptions = await TaskHelper.SafeAwaitTasks(tags.Select(t => mTagsManager.UpdateTagColorAsync(t, tagColor, removeColorsFromChildren)))
                .ConfigureAwait(false);

            if (exceptions.Any())
            {
                // Logging runs on the thread pool and is not awaited, so the dialog does not wait
                // for the log writes.
                Task.Run(() =>
                {
                    foreach(var ex in exceptions)
                    {
                        Log.Error(ex, "Error while updating tag color");
                    }
                });

                // All the tags failed only when there is one exception per tag. For example, 3
                // tags and 3 exceptions gives "Changing colors failed", while 3 tags and 1
                // exception gives the partial message.
                if (exceptions.Count() == tags.Count())
                {
                    this.mMessageDialog.ShowErrorAsync("Changing colors failed");
                }
                else
                {
                    this.mMessageDialog.ShowErrorAsync("Changing color on some tags failed");
                }
            }
        }
    }
}
