using System;

namespace UIEffect
{
    #region Inheritance

    /// <summary>
    /// Provides the base class for animations that produce System.Windows.Media.LinearGradientBrush values.
    /// </summary>
    public abstract class LinearGradientBrushAnimationBase : System.Windows.Media.Animation.AnimationTimeline
    {
        /// <summary>
        /// Subclasses compute the animated brush here. It runs only after ReadPreamble and only
        /// while the clock is not stopped, so implementations need not repeat those checks.
        /// </summary>
        protected abstract System.Windows.Media.LinearGradientBrush GetCurrentValueCore(System.Windows.Media.LinearGradientBrush defaultOriginValue,
                                                                                        System.Windows.Media.LinearGradientBrush defaultDestinationValue,
                                                                                        System.Windows.Media.Animation.AnimationClock animationClock);

        /// <summary>
        /// Creates a new instance of the LinearGradientBrushAnimationBase class.
        /// </summary>
        protected LinearGradientBrushAnimationBase() { }

        /// <summary>
        /// Creates a modifiable copy of this LinearGradientBrushAnimationBase by making deep copies of its values.
        /// </summary>
        public new LinearGradientBrushAnimationBase Clone() { return (LinearGradientBrushAnimationBase)base.Clone(); }

        /// <summary>
        /// Calculates a value that represents the current value of the property being animated, as determined by the LinearGradientBrushAnimationBase.
        /// </summary>
        /// <param name="defaultOriginValue">The original value of the property being animated.</param>
        /// <param name="defaultDestinationValue">The destination value of the property being animated.</param>
        /// <param name="animationClock">An System.Windows.Media.Animation.AnimationClock that generates the System.Windows.Media.Animation.Clock.CurrentTime values used to determine the current output value of this animation.</param>
        public sealed override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, System.Windows.Media.Animation.AnimationClock animationClock)
        {
            // Null origin or destination values are rejected before the casts. A value that is not
            // a LinearGradientBrush fails at the cast below with InvalidCastException.
            if (defaultOriginValue == null) throw new ArgumentNullException("defaultOriginValue");
            if (defaultDestinationValue == null) throw new ArgumentNullException("defaultDestinationValue");

            // Forwarding to the typed overload means the clock checks below apply to both entry
            // points. The typed overload itself does not check the two brushes for null.
            return this.GetCurrentValue((System.Windows.Media.LinearGradientBrush)defaultOriginValue, (System.Windows.Media.LinearGradientBrush)defaultDestinationValue, animationClock);
        }

        /// <summary>
        /// Calculates a value that represents the current value of the property being animated, as determined by the LinearGradientBrushAnimationBase.
        /// </summary>
        /// <param name="defaultOriginValue">The original value of the property being animated.</param>
        /// <param name="defaultDestinationValue">The destination value of the property being animated.</param>
        /// <param name="animationClock">An System.Windows.Media.Animation.AnimationClock that generates the System.Windows.Media.Animation.Clock.CurrentTime values used to determine the current output value of this animation.</param>
        public System.Windows.Media.LinearGradientBrush GetCurrentValue(System.Windows.Media.LinearGradientBrush defaultOriginValue,
                                                                        System.Windows.Media.LinearGradientBrush defaultDestinationValue,
                                                                        System.Windows.Media.Animation.AnimationClock animationClock)
        {
            // ReadPreamble makes the Freezable check that it is being read from a valid thread
            // before any state is used.
            this.ReadPreamble();

            if (animationClock == null) throw new ArgumentNullException("animationClock");
            // A stopped clock returns the destination brush unchanged, without calling
            // GetCurrentValueCore.
            if (animationClock.CurrentState == System.Windows.Media.Animation.ClockState.Stopped) return defaultDestinationValue;

            return this.GetCurrentValueCore(defaultOriginValue, defaultDestinationValue, animationClock);
        }

        /// <summary>
        /// Gets the type of the value that this animation produces.
        /// </summary>
        public override Type TargetPropertyType { get { return typeof(System.Windows.Media.LinearGradientBrush); } }
    }

    #endregion
}
