/*
 * TextBox-derived label that carries an Action string and an ActionStates State, with a default
 * style keyed to its own type. On Loaded it replaces Text with Text2 when IsVie is false and Text2
 * is non-empty, so one control can hold two text variants.
 */
using System.Windows.Controls;
using System.Windows;

using System;

using DalnoLio;

using LorlaNor;

using Obj = DalnoLio.StartupBase;

namespace Glsdkcth
{
    public class LabelAction : TextBox
    {
        #region "Các biến phụ thuộc"
        #region "Action"

        public string Action
        {
            get { return (string)GetValue(ActionProperty); }
            set { SetValue(ActionProperty, value); }
        }

        public static readonly DependencyProperty ActionProperty =
            DependencyProperty.Register("Action", typeof(string), typeof(LabelAction), new PropertyMetadata(""));

        #endregion

        #region "State"

        public ActionStates State
        {
            get { return (ActionStates)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        /// <summary>
        /// Defaults to ActionStates.None, the same enum whose Success and Fail values Ket_syvario
        /// returns.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State", typeof(ActionStates), typeof(LabelAction), new PropertyMetadata(ActionStates.None));

        #endregion

        #region "Text2"

        public string Text2
        {
            get { return (string)GetValue(Text2Property); }
            set { SetValue(Text2Property, value); }
        }

        public static readonly DependencyProperty Text2Property =
            DependencyProperty.Register("Text2", typeof(string), typeof(LabelAction), new PropertyMetadata(""));

        #endregion
        #endregion
        static LabelAction()
        {
            // Makes the control look up a style keyed by LabelAction rather than the TextBox
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabelAction), new FrameworkPropertyMetadata(typeof(LabelAction)));
        }

        #region "Constructor"

        public LabelAction()
        {
            Loaded += new RoutedEventHandler(LabelAction_Loaded);
        }

        #endregion

        #region "Event Handler"

        void LabelAction_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, but the swap only copies Text2 into Text, so
            // repeating it changes nothing further.
            if (!DalnoLio.StartupBase.IsVie && !String.IsNullOrEmpty(Text2)) Text = Text2;
        }

        #endregion

    }
}
