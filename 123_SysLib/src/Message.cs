// Stand-in for SysLib's numbered message table (Message.MessageList, getMessage), which 229_INBK1X
// App.xaml.cs reads for the text and the caption of its "no right" message. The texts are kept in the
// library's resources, like its other strings (StringTable, Properties.Resources), and no part of the
// source tree holds them, so no text is given here: every read stops with NotSupportedException.
using System;

namespace SysLib
{
    public static class Message
    {
        /// <summary>The numbered messages the callers ask for.</summary>
        public enum MessageList
        {
            MSG0044 = 44
        }

        /// <summary>The text of the message.</summary>
        public static string getMessage(MessageList id)
        {
            return getMessage(id, 0);
        }

        /// <summary>Part <paramref name="index"/> of the message (0 the text, 1 its caption).</summary>
        public static string getMessage(MessageList id, int index)
        {
            throw new NotSupportedException("the message table of SysLib (" + id + ") is not part of the source");
        }
    }
}
