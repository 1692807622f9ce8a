using PelsaVan.Numerics.Matrixes;

namespace PelsaVan.Numerics._Dimensions
{
	/// <summary>次元 1</summary>
	public sealed class _1 : Dimension.One { public _1() { } }
	/// <summary>次元 2</summary>
	public sealed class _2 : Dimension.NotStaticOne.Constant.StaticOverOne<_2> { public _2() { } }
	/// <summary>次元 3</summary>
	public sealed class _3 : Dimension.NotStaticOne.Constant.StaticOverOne<_3> { public _3() { } }
	/// <summary>次元 4</summary>
	public sealed class _4 : Dimension.NotStaticOne.Constant.StaticOverOne<_4> { public _4() { } }
	/// <summary>次元 5</summary>
	public sealed class _5 : Dimension.NotStaticOne.Constant.StaticOverOne<_5> { public _5() { } }
	/// <summary>次元 6</summary>
	public sealed class _6 : Dimension.NotStaticOne.Constant.StaticOverOne<_6> { public _6() { } }
	/// <summary>次元 7</summary>
	public sealed class _7 : Dimension.NotStaticOne.Constant.StaticOverOne<_7> { public _7() { } }
	/// <summary>次元 8</summary>
	public sealed class _8 : Dimension.NotStaticOne.Constant.StaticOverOne<_8> { public _8() { } }
	/// <summary>次元 9</summary>
	public sealed class _9 : Dimension.NotStaticOne.Constant.StaticOverOne<_9> { public _9() { } }
	/// <summary>次元 10</summary>
	public sealed class A10 : Dimension.NotStaticOne.Constant.StaticOverOne<A10> { public A10() { } }
	/// <summary>次元 11</summary>
	public sealed class B11 : Dimension.NotStaticOne.Constant.StaticOverOne<B11> { public B11() { } }
	/// <summary>次元 12</summary>
	public sealed class C12 : Dimension.NotStaticOne.Constant.StaticOverOne<C12> { public C12() { } }
	/// <summary>次元 13</summary>
	public sealed class D13 : Dimension.NotStaticOne.Constant.StaticOverOne<D13> { public D13() { } }
	/// <summary>次元 14</summary>
	public sealed class E14 : Dimension.NotStaticOne.Constant.StaticOverOne<E14> { public E14() { } }
	/// <summary>次元 15</summary>
	public sealed class F15 : Dimension.NotStaticOne.Constant.StaticOverOne<F15> { public F15() { } }
}
