/*
 * A named render template that lists the studios it uses, identified by their GUIDs. Only Name can
 * change after construction, and it raises change notifications only when the new value differs
 * from the current one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using sybelio.ComponentModel;

namespace Connecter.Components.GeneratePreviewsWithStudios;

public class RenderWithStudioTemplate : NotifyingPropertyChangeObject, IRenderWithStudioTemplate
{
    private string mName;

    public Guid Guid
    {
        get;
        private set;
    }

    public string Name
    {
        get
        {
            return this.mName;
        }

        set
        {
            // String.Equals compares ordinally, so a change of case alone still counts as a
            // change. Setting null when the name is already null raises no events.
            if (String.Equals(this.mName, value))
            {
                return;
            }
            OnPropertyChanging(nameof(Name));
            this.mName = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    public DateTime CreatedAt
    {
        get;
        private set;
    }

    public Guid[] StudioGuids
    {
        get;
        private set;
    }

    IReadOnlyList<Guid> IRenderWithStudioTemplate.StudioGuids
    {
        get
        {
            // Returns the same array instance, not a copy.
            return this.StudioGuids;
        }
    }

    public RenderWithStudioTemplate(Guid guid, String name, DateTime createdAt, Guid[] studioGuids)
    {
        this.Guid = guid;
        // Writes the field directly, so no change notifications are raised during construction.
        this.mName = name;
        this.StudioGuids = studioGuids;
        this.CreatedAt = createdAt;
    }
}
