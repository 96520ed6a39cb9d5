/*
 * A button's caption text paired with an Action.
 */
using System;

namespace Connecter.Services
{
	public interface IButtonInfo
    {
        string Caption { get; }

        Action Action { get; }
	}
}
