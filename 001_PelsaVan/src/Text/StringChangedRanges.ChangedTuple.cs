/*
 * Bundles five independently typed values into one read-only struct, so two successive changes can
 * be merged as a single value.
 */
namespace PelsaVan.Text
{
	partial class StringChangedRanges
	{
		/// <summary>
		///		两次改变合并时使用的五个区域：前一次改变的原始区域、前一次改变的结果区域、中间文本中的区域、
		///		后一次改变的原始区域、后一次改变的结果区域。
		/// </summary>
		internal struct ChangedTuple<TOld, TOldMid, TMid, TNewMid, TNew>
		{
			/// <summary>
			/// Each argument is stored as it is into the property in the same position.
			/// </summary>
			public ChangedTuple(TOld old, TOldMid oldMid, TMid mid, TNewMid newMid, TNew @new)
			{
				Old = old;
				OldMid = oldMid;
				Mid = mid;
				NewMid = newMid;
				New = @new;
			}

			public TOld Old { get; }
			public TOldMid OldMid { get; }
			public TMid Mid { get; }
			public TNewMid NewMid { get; }
			public TNew New { get; }
		}
	}
}
