/*
 * Combines two chart creators into one: the main creator draws against the given axes, and the sub
 * creator draws against the same axes with sub and main swapped. Their drawn items are merged, and
 * value scale adjustment comes from the main creator alone.
 */
namespace PelsaVan.Drawing
{
    using System;
    using PelsaVan.Drawing;

    [Serializable]
    public class ChartCreatorDual : ChartCreator
    {
        ChartCreator _main;
        ChartCreator _sub;

        public ChartCreatorDual(ChartCreator main, ChartCreator sub)
        {
            Checker.ArgumentNotNull(main, 1);
            Checker.ArgumentNotNull(sub, 1);
            _main = main;
            _sub = sub;
            // Both inner creators get this instance as owner before any drawing.
            _main.SetOwner(this);
            _sub.SetOwner(this);
        }

        protected internal override float RetouchValueScale(float originalScale, ChartAxisType axis)
        {
            // The sub creator is never asked, so its scale adjustment has no effect here.
            var mainScale = this._main.RetouchValueScale(originalScale, axis);
            return mainScale;
        }

        protected internal sealed override ChartDrawingItems DrawCore(Graphics2D g, ChartCreator.AxesConnection data, bool draw)
        {
            var mainItems = this._main.DrawCore(g, data, draw);
            var subItems = this._sub.DrawCore(g, data.ExchangeSubAndMainXYZAxis(), draw);
            // Merges both results with the | operator of ChartDrawingItems.
            return mainItems | subItems; 
        }
    }
}
