/*
 * An exception that carries a component name and an ActionType alongside the usual message. It
 * writes both values into serialization data ahead of the base exception's fields, and adds a
 * component line to its text form. Only the two-argument constructor sets either value; the other
 * three leave the name empty and the action at its default.
 */
namespace Ralbevel.Exceptions
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;

    [Serializable]
    public sealed class MissingComponentException : Exception
    {
        /// <summary>
        /// Holds the enum's zero value unless the two-argument constructor assigns it.
        /// </summary>
        private ActionType actionType;
        private string componentName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MissingComponentException()
        {
            // The name is set to empty instead of being left null, because ToString reads its
            // Length and would throw on null.
            componentName = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MissingComponentException(string message) : base(message)
        {
            componentName = "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MissingComponentException(string message, Exception inner) : base(message, inner)
        {
            componentName = "";
        }

        /// <summary>
        /// The component name is also passed to the base as the message, so Message and
        /// ComponentName hold the same string here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MissingComponentException(string componentName, ActionType actionType) : base(componentName)
        {
            this.componentName = componentName;
            this.actionType = actionType;
        }

        public ActionType ActionType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.actionType;
            }
        }

        public string ComponentName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.componentName;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Both fields are stored under string keys returned by the lookup call, and reading
            // them back needs those same keys.
            info.AddValue(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3956), this.actionType);
            info.AddValue(HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(3980), this.componentName);
            // The base call adds the standard exception fields to the same info object after the
            // two custom entries.
            base.GetObjectData(info, context);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            string text = base.ToString();
            // The line break puts the component line after the base text, which already holds the
            // type, message and stack trace.
            text = text + Environment.NewLine;
            // An empty name, as left by the first three constructors, selects a fixed fallback
            // text instead of the name.
            if (this.componentName.Length > 0)
            {
                text = text + HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(4016) + this.componentName;
            }
            else
            {
                text = text + HMFJCKBNIJKLMEKAFCBBIPCOPAICOOAMDMBC.KFCKCHLELBKNNGDDMNEDOACOCDOCCCBJAMCP.HNHNGNCELJDBELNECCHDBGPDNLBGFJJOMABG(4084);
            }
            return text;
        }
    }
}
