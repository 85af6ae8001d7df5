using System.Collections.Generic;
using System.Linq;
using Fabulous;
using Fabulous.Eto;
using Microsoft.FSharp.Core;
using Shared;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using WidgetArray = Fabulous.StackAllocatedCollections.MutStackArray1.T<Fabulous.Widget>;

namespace Widgets.Share
{
    public static partial class View
    {
        /// <summary>
        /// The widget's items for a vertical stack: the share's name, the link icon (copies its
        /// link), one row per member with its permission, and Done.
        /// </summary>
        public static Content<TMsg> view<TMsg>(Types.Model model, FSharpFunc<Types.Msg, TMsg> msgMap)
        {
            var items = new List<Widget> { Item<TMsg>(new WidgetBuilder<TMsg, ILabel>(Label.WidgetKey, TextControl.Text.WithValue("Share " + model.Name)).Compile()) };
            WidgetArray link = LinkIconView(msgMap, null).Widgets;
            items.Add(link.one);
            foreach (ShareMember member in model.Members)
                items.Add(CreateShareMemberItem(msgMap, member).Compile());
            var done = new WidgetBuilder<TMsg, ILinkButton>(LinkButton.WidgetKey, TextControl.Text.WithValue("Done"))
                .AddScalar(LinkButton.Click.WithValue(new DoneClickHandler<TMsg>(msgMap)));
            items.Add(Item<TMsg>(done.Compile()));
            return new Content<TMsg>(WidgetArray.NewMany(((ushort)items.Count, items.ToArray())));
        }

        private static Widget Item<TMsg>(Widget control) =>
            new WidgetBuilder<TMsg, IStackLayoutItem>(StackLayoutItem.WidgetKey,
                (Scalars.empty(), FSharpValueOption<WidgetAttribute[]>.NewValueSome(new[] { StackLayoutItem.Control.WithValue(control) }), FSharpValueOption<WidgetCollectionAttribute[]>.ValueNone)).Compile();

        /// <summary>Done clicked: the widget closes.</summary>
        internal sealed class DoneClickHandler<TMsg> : OptimizedClosures.FSharpFunc<Eto.Forms.LinkButton, System.EventArgs, TMsg>
        {
            public FSharpFunc<Types.Msg, TMsg> msgMap;

            internal DoneClickHandler(FSharpFunc<Types.Msg, TMsg> msgMap)
            {
                this.msgMap = msgMap;
            }

            public override TMsg Invoke(Eto.Forms.LinkButton link, System.EventArgs args) => msgMap.Invoke(Types.Msg.Close);
        }
    }
}
