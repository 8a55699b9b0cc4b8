using System;

namespace ME.APP.Interface
{
    /// <summary>The platform's keyboard: tells when the on-screen keyboard opens and closes.</summary>
    public interface IKeyboardHelper
    {
        event EventHandler KeyboardIsShown;
        event EventHandler KeyboardIsHidden;
    }
}
