/*
 * Carries the text and callbacks for an accept/cancel prompt: the message, the title, the button
 * captions, two bool-taking actions and a CheckTabLock flag.
 */
using System;

namespace PosSmartDevices.Common
{
    public class MessagingCenterArgs
    {
       public string Message { get; set; }
       public string Title { get; set; }
       public string AcceptText { get; set; }
       public string CancelText { get; set; }
       public Action<bool> Accept { get; set; }
       public Action<bool> Cancel { get; set; }
       public bool CheckTabLock { get; set; }
    }
}
