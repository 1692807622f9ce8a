using System;
using System.Drawing;
using System.Windows.Forms;
using static PelsaVan.ComponentModel.PelsaVanCore;

namespace PelsaVan.Windows.Forms
{
    /// <summary>
    /// フェールドで受け取る最小単位のイベント情報を表します。
    /// </summary>
    public class MouseEventHandler : NonElement
    {
        /// <summary>
        /// All three values are fixed at construction, so one instance always describes a single
        /// event against one form.
        /// </summary>
        private readonly MouseEventType _type;
        private readonly Point _point;
        private readonly Form _form;

        /// <summary>
        /// マウスに割り当てられたイベントの情報を取得します。
        /// </summary>
        public MouseEventType Type { get { return this._type; } }

        /// <summary>
        /// マウスのスクリーン座標を取得します。
        /// </summary>
        public Point Location { get { return this._point; } }

        /// <summary>
        /// キャプチャを行うフォームを取得します。
        /// </summary>
        public Form Form { get { return this._form; } }

        /// <summary>
        /// イベント情報の初期化を行います。
        /// </summary>
        /// <param name="form">イベント情報を格納したフォーム。</param>
        /// <param name="point">マウスのスクリーン座標。</param>
        /// <param name="type">マウスに割り当てられたイベントの情報。</param>
        public MouseEventHandler(Form form, Point point, MouseEventType type)
        {
            // The form is required; the point and type are value types and are stored as given.
            Checker.ArgumentNotNull(form, 1);

            this._form = form;
            this._point = point;
            this._type = type;
        }

        /// <summary>
        /// マウスに割り当てられたイベントの名前を取得します。
        /// </summary>
        /// <returns>マウスに割り当てられたイベントの名前。</returns>
        public sealed override string ToString() { return this._type.ToString(); }
    }

    /// <summary>
    /// フェールドで受け取る最小単位のイベント情報を表します。
    /// </summary>
    /// <typeparam name="T">Form 又はその派生クラスによる型。</typeparam>
    public sealed class MouseEventHandler<T> : MouseEventHandler where T : Form
    {
        /// <summary>
        /// This keeps the form typed as T so callers need no cast; the base class stores the same
        /// reference, so both Form properties return one object.
        /// </summary>
        private readonly T _form;

        /// <summary>
        /// キャプチャを行うフォームを取得します。
        /// </summary>
        public new T Form { get { return this._form; } }

        /// <summary>
        /// イベント情報の初期化を行います。
        /// </summary>
        /// <param name="form">イベント情報を格納したフォーム。</param>
        /// <param name="point">マウスのスクリーン座標。</param>
        /// <param name="type">マウスに割り当てられたイベントの情報。</param>
        public MouseEventHandler(T form, Point point, MouseEventType type) : base(form, point, type) { this._form = form; }
    }
}
