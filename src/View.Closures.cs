using System;
using Fabulous;
using Fabulous.Eto;
using Microsoft.FSharp.Core;
using Scalars = Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>;
using ScalarsFunc = Microsoft.FSharp.Core.FSharpFunc<Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>, Fabulous.StackAllocatedCollections.StackList.StackList<Fabulous.ScalarAttribute>>;

/// <summary>Adds one scalar attribute to the list it is given.</summary>
internal sealed class ScalarAdder : FSharpFunc<Scalars, Scalars>
{
    public ScalarAttribute attribute;

    internal ScalarAdder(ScalarAttribute attribute)
    {
        this.attribute = attribute;
    }

    public override Scalars Invoke(Scalars scalars) => Scalars.add(ref scalars, attribute);
}

/// <summary>Runs the handler and gives its message as object.</summary>
internal sealed class BoxedHandler<T, TArgs, TMsg> : OptimizedClosures.FSharpFunc<T, TArgs, object>
{
    public FSharpFunc<T, FSharpFunc<TArgs, TMsg>> handler;

    internal BoxedHandler(FSharpFunc<T, FSharpFunc<TArgs, TMsg>> handler)
    {
        this.handler = handler;
    }

    public override object Invoke(T value, TArgs args) => FSharpFunc<T, TArgs>.InvokeFast(handler, value, args);
}

// ScalarAdder and BoxedHandler serve the closures of every page's view.

// The closures of the shell's view (View.MainView.cs): for each optional argument of a widget, the
// fallback (None adds nothing) and the setter (Some adds the attribute), the chooser of the given
// widget attributes and the mappers that make a child widget an attribute.
public static partial class View
{
    internal sealed class pb : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pb fhq = new pb();

        internal pb()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class pc : FSharpFunc<Eto.Forms.Orientation, ScalarsFunc>
    {
        internal static readonly pc fhr = new pc();

        internal pc()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.Orientation value) => new ScalarAdder(StackLayout.Orientation.WithValue(value));
    }

    internal sealed class pd : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pd fhs = new pd();

        internal pd()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class pe : FSharpFunc<int, ScalarsFunc>
    {
        internal static readonly pe fht = new pe();

        internal pe()
        {
        }

        public override ScalarsFunc Invoke(int value) => new ScalarAdder(StackLayout.Spacing.WithValue(value));
    }

    internal sealed class pf : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pf fhu = new pf();

        internal pf()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class pg : FSharpFunc<Eto.Forms.HorizontalAlignment, ScalarsFunc>
    {
        internal static readonly pg fhv = new pg();

        internal pg()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment value) => new ScalarAdder(StackLayout.HorizontalContentAlignment.WithValue(value));
    }

    internal sealed class ph : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly ph fhw = new ph();

        internal ph()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class pi : FSharpFunc<Eto.Forms.VerticalAlignment, ScalarsFunc>
    {
        internal static readonly pi fhx = new pi();

        internal pi()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment value) => new ScalarAdder(StackLayout.VerticalContentAlignment.WithValue(value));
    }

    internal sealed class pj : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pj fhy = new pj();

        internal pj()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class pk : FSharpFunc<bool, ScalarsFunc>
    {
        internal static readonly pk fhz = new pk();

        internal pk()
        {
        }

        public override ScalarsFunc Invoke(bool value) => new ScalarAdder(StackLayout.AlignLabels.WithValue(value));
    }

    internal sealed class pl : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pl fia = new pl();

        internal pl()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class pm : FSharpFunc<Eto.Forms.Orientation, ScalarsFunc>
    {
        internal static readonly pm fib = new pm();

        internal pm()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.Orientation value) => new ScalarAdder(StackLayout.Orientation.WithValue(value));
    }

    internal sealed class pn : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pn fic = new pn();

        internal pn()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class po : FSharpFunc<int, ScalarsFunc>
    {
        internal static readonly po fid = new po();

        internal po()
        {
        }

        public override ScalarsFunc Invoke(int value) => new ScalarAdder(StackLayout.Spacing.WithValue(value));
    }

    internal sealed class pp : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pp fie = new pp();

        internal pp()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class pq : FSharpFunc<Eto.Forms.HorizontalAlignment, ScalarsFunc>
    {
        internal static readonly pq fif = new pq();

        internal pq()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment value) => new ScalarAdder(StackLayout.HorizontalContentAlignment.WithValue(value));
    }

    internal sealed class pr : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pr fig = new pr();

        internal pr()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class ps : FSharpFunc<Eto.Forms.VerticalAlignment, ScalarsFunc>
    {
        internal static readonly ps fih = new ps();

        internal ps()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment value) => new ScalarAdder(StackLayout.VerticalContentAlignment.WithValue(value));
    }

    internal sealed class pt : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pt fii = new pt();

        internal pt()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class pu : FSharpFunc<bool, ScalarsFunc>
    {
        internal static readonly pu fij = new pu();

        internal pu()
        {
        }

        public override ScalarsFunc Invoke(bool value) => new ScalarAdder(StackLayout.AlignLabels.WithValue(value));
    }

    internal sealed class pv : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pv fik = new pv();

        internal pv()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class pw : FSharpFunc<Eto.Drawing.Image, ScalarsFunc>
    {
        internal static readonly pw fil = new pw();

        internal pw()
        {
        }

        public override ScalarsFunc Invoke(Eto.Drawing.Image value) => new ScalarAdder(ImageView.Image.WithValue(value));
    }

    internal sealed class px : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
    {
        internal static readonly px fim = new px();

        internal px()
        {
        }

        public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
    }

    internal sealed class py : FSharpFunc<WidgetBuilder<Types.Msg, ICursor>, WidgetAttribute>
    {
        internal static readonly py fin = new py();

        internal py()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, ICursor> builder) => Control.Cursor.WithValue(builder.Compile());
    }

    internal sealed class pz : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly pz fio = new pz();

        internal pz()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qa : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
    {
        internal static readonly qa fip = new qa();

        internal qa()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
    }

    internal sealed class qb : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly qb fiq = new qb();

        internal qb()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qc : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
    {
        internal static readonly qc fir = new qc();

        internal qc()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(StackLayoutItem.VerticalAlignment<object>().WithValue(value));
    }

    internal sealed class qd : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly qd fis = new qd();

        internal qd()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qe : FSharpFunc<bool, ScalarsFunc>
    {
        internal static readonly qe fit = new qe();

        internal qe()
        {
        }

        public override ScalarsFunc Invoke(bool value) => new ScalarAdder(StackLayoutItem.Expand.WithValue(value));
    }

    internal sealed class qf : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
    {
        internal static readonly qf fiu = new qf();

        internal qf()
        {
        }

        public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
    }

    internal sealed class qg : FSharpFunc<WidgetBuilder<Types.Msg, IImageView>, WidgetAttribute>
    {
        internal static readonly qg fiv = new qg();

        internal qg()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, IImageView> builder) => StackLayoutItem.Control.WithValue(builder.Compile());
    }

    internal sealed class qh : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly qh fiw = new qh();

        internal qh()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qi : FSharpFunc<string, ScalarsFunc>
    {
        internal static readonly qi fix = new qi();

        internal qi()
        {
        }

        public override ScalarsFunc Invoke(string value) => new ScalarAdder(Label.Text.WithValue(value));
    }

    internal sealed class qj : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly qj fiy = new qj();

        internal qj()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qk : FSharpFunc<Eto.Forms.WrapMode, ScalarsFunc>
    {
        internal static readonly qk fiz = new qk();

        internal qk()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.WrapMode value) => new ScalarAdder(Label.Wrap.WithValue(value));
    }

    internal sealed class ql : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly ql fja = new ql();

        internal ql()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qm : FSharpFunc<Eto.Forms.TextAlignment, ScalarsFunc>
    {
        internal static readonly qm fjb = new qm();

        internal qm()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.TextAlignment value) => new ScalarAdder(Label.TextAlignment.WithValue(value));
    }

    internal sealed class qn : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly qn fjc = new qn();

        internal qn()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qo : FSharpFunc<Eto.Forms.HorizontalAlign, ScalarsFunc>
    {
        internal static readonly qo fjd = new qo();

        internal qo()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlign value) => new ScalarAdder(Label.TextAlignment.WithValue(value));
    }

    internal sealed class qp : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly qp fje = new qp();

        internal qp()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qq : FSharpFunc<Eto.Forms.VerticalAlignment, ScalarsFunc>
    {
        internal static readonly qq fjf = new qq();

        internal qq()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment value) => new ScalarAdder(Label.VerticalAlignment.WithValue(value));
    }

    internal sealed class qr : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly qr fjg = new qr();

        internal qr()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qs : FSharpFunc<Eto.Forms.VerticalAlign, ScalarsFunc>
    {
        internal static readonly qs fjh = new qs();

        internal qs()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlign value) => new ScalarAdder(Label.VerticalAlignment.WithValue(value));
    }

    internal sealed class qt : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
    {
        internal static readonly qt fji = new qt();

        internal qt()
        {
        }

        public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
    }

    internal sealed class qu : FSharpFunc<WidgetBuilder<Types.Msg, IFont>, WidgetAttribute>
    {
        internal static readonly qu fjj = new qu();

        internal qu()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, IFont> builder) => CommonControl.Font.WithValue(builder.Compile());
    }

    internal sealed class qv : FSharpFunc<WidgetBuilder<Types.Msg, ICursor>, WidgetAttribute>
    {
        internal static readonly qv fjk = new qv();

        internal qv()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, ICursor> builder) => Control.Cursor.WithValue(builder.Compile());
    }

    internal sealed class qx : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly qx fjl = new qx();

        internal qx()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class qy : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
    {
        internal static readonly qy fjm = new qy();

        internal qy()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
    }

    internal sealed class qz : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly qz fjn = new qz();

        internal qz()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class ra : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
    {
        internal static readonly ra fjo = new ra();

        internal ra()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(StackLayoutItem.VerticalAlignment<object>().WithValue(value));
    }

    internal sealed class rb : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rb fjp = new rb();

        internal rb()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class rc : FSharpFunc<bool, ScalarsFunc>
    {
        internal static readonly rc fjq = new rc();

        internal rc()
        {
        }

        public override ScalarsFunc Invoke(bool value) => new ScalarAdder(StackLayoutItem.Expand.WithValue(value));
    }

    internal sealed class rd : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
    {
        internal static readonly rd fjr = new rd();

        internal rd()
        {
        }

        public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
    }

    internal sealed class re : FSharpFunc<WidgetBuilder<Types.Msg, ILabel>, WidgetAttribute>
    {
        internal static readonly re fjs = new re();

        internal re()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, ILabel> builder) => StackLayoutItem.Control.WithValue(builder.Compile());
    }

    internal sealed class rf : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rf fjt = new rf();

        internal rf()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class rg : FSharpFunc<string, ScalarsFunc>
    {
        internal static readonly rg fju = new rg();

        internal rg()
        {
        }

        public override ScalarsFunc Invoke(string value) => new ScalarAdder(Label.Text.WithValue(value));
    }

    internal sealed class rh : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rh fjv = new rh();

        internal rh()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class ri : FSharpFunc<Eto.Forms.WrapMode, ScalarsFunc>
    {
        internal static readonly ri fjw = new ri();

        internal ri()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.WrapMode value) => new ScalarAdder(Label.Wrap.WithValue(value));
    }

    internal sealed class rj : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rj fjx = new rj();

        internal rj()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class rk : FSharpFunc<Eto.Forms.TextAlignment, ScalarsFunc>
    {
        internal static readonly rk fjy = new rk();

        internal rk()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.TextAlignment value) => new ScalarAdder(Label.TextAlignment.WithValue(value));
    }

    internal sealed class rl : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rl fjz = new rl();

        internal rl()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class rm : FSharpFunc<Eto.Forms.HorizontalAlign, ScalarsFunc>
    {
        internal static readonly rm fka = new rm();

        internal rm()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlign value) => new ScalarAdder(Label.TextAlignment.WithValue(value));
    }

    internal sealed class rn : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rn fkb = new rn();

        internal rn()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class ro : FSharpFunc<Eto.Forms.VerticalAlignment, ScalarsFunc>
    {
        internal static readonly ro fkc = new ro();

        internal ro()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment value) => new ScalarAdder(Label.VerticalAlignment.WithValue(value));
    }

    internal sealed class rp : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rp fkd = new rp();

        internal rp()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class rq : FSharpFunc<Eto.Forms.VerticalAlign, ScalarsFunc>
    {
        internal static readonly rq fke = new rq();

        internal rq()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlign value) => new ScalarAdder(Label.VerticalAlignment.WithValue(value));
    }

    internal sealed class rr : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
    {
        internal static readonly rr fkf = new rr();

        internal rr()
        {
        }

        public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
    }

    internal sealed class rs : FSharpFunc<WidgetBuilder<Types.Msg, IFont>, WidgetAttribute>
    {
        internal static readonly rs fkg = new rs();

        internal rs()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, IFont> builder) => CommonControl.Font.WithValue(builder.Compile());
    }

    internal sealed class rt : FSharpFunc<WidgetBuilder<Types.Msg, ICursor>, WidgetAttribute>
    {
        internal static readonly rt fkh = new rt();

        internal rt()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, ICursor> builder) => Control.Cursor.WithValue(builder.Compile());
    }

    internal sealed class rv : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rv fki = new rv();

        internal rv()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class rw : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
    {
        internal static readonly rw fkj = new rw();

        internal rw()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
    }

    internal sealed class rx : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rx fkk = new rx();

        internal rx()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class ry : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
    {
        internal static readonly ry fkl = new ry();

        internal ry()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(StackLayoutItem.VerticalAlignment<object>().WithValue(value));
    }

    internal sealed class rz : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly rz fkm = new rz();

        internal rz()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class sa : FSharpFunc<bool, ScalarsFunc>
    {
        internal static readonly sa fkn = new sa();

        internal sa()
        {
        }

        public override ScalarsFunc Invoke(bool value) => new ScalarAdder(StackLayoutItem.Expand.WithValue(value));
    }

    internal sealed class sb : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
    {
        internal static readonly sb fko = new sb();

        internal sb()
        {
        }

        public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
    }

    internal sealed class sc : FSharpFunc<WidgetBuilder<Types.Msg, ILabel>, WidgetAttribute>
    {
        internal static readonly sc fkp = new sc();

        internal sc()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, ILabel> builder) => StackLayoutItem.Control.WithValue(builder.Compile());
    }

    internal sealed class sd : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sd fkq = new sd();

        internal sd()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class se : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
    {
        internal static readonly se fkr = new se();

        internal se()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
    }

    internal sealed class sf : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sf fks = new sf();

        internal sf()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class sg : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
    {
        internal static readonly sg fkt = new sg();

        internal sg()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(StackLayoutItem.VerticalAlignment<object>().WithValue(value));
    }

    internal sealed class sh : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sh fku = new sh();

        internal sh()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class si : FSharpFunc<bool, ScalarsFunc>
    {
        internal static readonly si fkv = new si();

        internal si()
        {
        }

        public override ScalarsFunc Invoke(bool value) => new ScalarAdder(StackLayoutItem.Expand.WithValue(value));
    }

    internal sealed class sj : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
    {
        internal static readonly sj fkw = new sj();

        internal sj()
        {
        }

        public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
    }

    internal sealed class sk : FSharpFunc<WidgetBuilder<Types.Msg, IStackLayout>, WidgetAttribute>
    {
        internal static readonly sk fkx = new sk();

        internal sk()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, IStackLayout> builder) => StackLayoutItem.Control.WithValue(builder.Compile());
    }

    internal sealed class sl : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sl fky = new sl();

        internal sl()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class sm : FSharpFunc<Eto.Forms.Orientation, ScalarsFunc>
    {
        internal static readonly sm fkz = new sm();

        internal sm()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.Orientation value) => new ScalarAdder(StackLayout.Orientation.WithValue(value));
    }

    internal sealed class sn : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sn fla = new sn();

        internal sn()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class so : FSharpFunc<int, ScalarsFunc>
    {
        internal static readonly so flb = new so();

        internal so()
        {
        }

        public override ScalarsFunc Invoke(int value) => new ScalarAdder(StackLayout.Spacing.WithValue(value));
    }

    internal sealed class sp : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sp flc = new sp();

        internal sp()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class sq : FSharpFunc<Eto.Forms.HorizontalAlignment, ScalarsFunc>
    {
        internal static readonly sq fld = new sq();

        internal sq()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment value) => new ScalarAdder(StackLayout.HorizontalContentAlignment.WithValue(value));
    }

    internal sealed class sr : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sr fle = new sr();

        internal sr()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class ss : FSharpFunc<Eto.Forms.VerticalAlignment, ScalarsFunc>
    {
        internal static readonly ss flf = new ss();

        internal ss()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment value) => new ScalarAdder(StackLayout.VerticalContentAlignment.WithValue(value));
    }

    internal sealed class st : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly st flg = new st();

        internal st()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class su : FSharpFunc<bool, ScalarsFunc>
    {
        internal static readonly su flh = new su();

        internal su()
        {
        }

        public override ScalarsFunc Invoke(bool value) => new ScalarAdder(StackLayout.AlignLabels.WithValue(value));
    }

    internal sealed class sv : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sv fli = new sv();

        internal sv()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class sw : FSharpFunc<Eto.Forms.HorizontalAlignment?, ScalarsFunc>
    {
        internal static readonly sw flj = new sw();

        internal sw()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.HorizontalAlignment? value) => new ScalarAdder(StackLayoutItem.HorizontalAlignment<object>().WithValue(value));
    }

    internal sealed class sx : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sx flk = new sx();

        internal sx()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class sy : FSharpFunc<Eto.Forms.VerticalAlignment?, ScalarsFunc>
    {
        internal static readonly sy fll = new sy();

        internal sy()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.VerticalAlignment? value) => new ScalarAdder(StackLayoutItem.VerticalAlignment<object>().WithValue(value));
    }

    internal sealed class sz : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly sz flm = new sz();

        internal sz()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class ta : FSharpFunc<bool, ScalarsFunc>
    {
        internal static readonly ta fln = new ta();

        internal ta()
        {
        }

        public override ScalarsFunc Invoke(bool value) => new ScalarAdder(StackLayoutItem.Expand.WithValue(value));
    }

    internal sealed class tb : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
    {
        internal static readonly tb flo = new tb();

        internal tb()
        {
        }

        public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
    }

    internal sealed class tc : FSharpFunc<WidgetBuilder<Types.Msg, IStackLayout>, WidgetAttribute>
    {
        internal static readonly tc flp = new tc();

        internal tc()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, IStackLayout> builder) => StackLayoutItem.Control.WithValue(builder.Compile());
    }

    internal sealed class td : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly td flq = new td();

        internal td()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class te : FSharpFunc<Eto.Forms.Orientation, ScalarsFunc>
    {
        internal static readonly te flr = new te();

        internal te()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.Orientation value) => new ScalarAdder(Splitter.Orientation.WithValue(value));
    }

    internal sealed class tf : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly tf fls = new tf();

        internal tf()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class tg : FSharpFunc<Eto.Forms.SplitterFixedPanel, ScalarsFunc>
    {
        internal static readonly tg flt = new tg();

        internal tg()
        {
        }

        public override ScalarsFunc Invoke(Eto.Forms.SplitterFixedPanel value) => new ScalarAdder(Splitter.FixedPanel.WithValue(value));
    }

    internal sealed class th : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly th flu = new th();

        internal th()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class ti : FSharpFunc<double, ScalarsFunc>
    {
        internal static readonly ti flv = new ti();

        internal ti()
        {
        }

        public override ScalarsFunc Invoke(double value) => new ScalarAdder(Splitter.RelativePosition.WithValue(value));
    }

    internal sealed class tj : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly tj flw = new tj();

        internal tj()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class tk : FSharpFunc<int, ScalarsFunc>
    {
        internal static readonly tk flx = new tk();

        internal tk()
        {
        }

        public override ScalarsFunc Invoke(int value) => new ScalarAdder(Splitter.SplitterWidth.WithValue(value));
    }

    internal sealed class tl : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly tl fly = new tl();

        internal tl()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class tm : FSharpFunc<int, ScalarsFunc>
    {
        internal static readonly tm flz = new tm();

        internal tm()
        {
        }

        public override ScalarsFunc Invoke(int value) => new ScalarAdder(Splitter.Panel1MinimumSize.WithValue(value));
    }

    internal sealed class tn : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly tn fma = new tn();

        internal tn()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class to : FSharpFunc<int, ScalarsFunc>
    {
        internal static readonly to fmb = new to();

        internal to()
        {
        }

        public override ScalarsFunc Invoke(int value) => new ScalarAdder(Splitter.Panel2MinimumSize.WithValue(value));
    }

    internal sealed class tp : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly tp fmc = new tp();

        internal tp()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class tr : FSharpFunc<FSharpFunc<Eto.Forms.Splitter, FSharpFunc<Eto.Forms.SplitterPositionChangingEventArgs, Types.Msg>>, ScalarsFunc>
    {
        internal static readonly tr fmd = new tr();

        internal tr()
        {
        }

        public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.Splitter, FSharpFunc<Eto.Forms.SplitterPositionChangingEventArgs, Types.Msg>> value) => new ScalarAdder(Splitter.PositionChanging.WithValue(value));
    }

    internal sealed class ts : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly ts fme = new ts();

        internal ts()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class tu : FSharpFunc<FSharpFunc<Eto.Forms.Splitter, FSharpFunc<EventArgs, Types.Msg>>, ScalarsFunc>
    {
        internal static readonly tu fmf = new tu();

        internal tu()
        {
        }

        public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.Splitter, FSharpFunc<EventArgs, Types.Msg>> value) => new ScalarAdder(Splitter.PositionChangeStarted.WithValue(value));
    }

    internal sealed class tv : FSharpFunc<Scalars, Scalars>
    {
        internal static readonly tv fmg = new tv();

        internal tv()
        {
        }

        public override Scalars Invoke(Scalars scalars) => scalars;
    }

    internal sealed class tx : FSharpFunc<FSharpFunc<Eto.Forms.Splitter, FSharpFunc<EventArgs, Types.Msg>>, ScalarsFunc>
    {
        internal static readonly tx fmh = new tx();

        internal tx()
        {
        }

        public override ScalarsFunc Invoke(FSharpFunc<Eto.Forms.Splitter, FSharpFunc<EventArgs, Types.Msg>> value) => new ScalarAdder(Splitter.PositionChangeCompleted.WithValue(value));
    }

    internal sealed class ty : FSharpFunc<FSharpFunc<int, FSharpFunc<EventArgs, Types.Msg>>, FSharpFunc<int, FSharpFunc<EventArgs, object>>>
    {
        internal static readonly ty fmi = new ty();

        internal ty()
        {
        }

        public override FSharpFunc<int, FSharpFunc<EventArgs, object>> Invoke(FSharpFunc<int, FSharpFunc<EventArgs, Types.Msg>> handler) => new BoxedHandler<int, EventArgs, Types.Msg>(handler);
    }

    internal sealed class tz : FSharpFunc<FSharpOption<WidgetAttribute>, FSharpOption<WidgetAttribute>>
    {
        internal static readonly tz fmj = new tz();

        internal tz()
        {
        }

        public override FSharpOption<WidgetAttribute> Invoke(FSharpOption<WidgetAttribute> attribute) => attribute;
    }

    internal sealed class ua : FSharpFunc<WidgetBuilder<Types.Msg, IStackLayout>, WidgetAttribute>
    {
        internal static readonly ua fmk = new ua();

        internal ua()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, IStackLayout> builder) => Splitter.Panel1.WithValue(builder.Compile());
    }

    internal sealed class ub : FSharpFunc<WidgetBuilder<Types.Msg, IScrollable>, WidgetAttribute>
    {
        internal static readonly ub fml = new ub();

        internal ub()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, IScrollable> builder) => Splitter.Panel2.WithValue(builder.Compile());
    }

    internal sealed class uc : FSharpFunc<WidgetBuilder<Types.Msg, ICursor>, WidgetAttribute>
    {
        internal static readonly uc fmm = new uc();

        internal uc()
        {
        }

        public override WidgetAttribute Invoke(WidgetBuilder<Types.Msg, ICursor> builder) => Control.Cursor.WithValue(builder.Compile());
    }

}
