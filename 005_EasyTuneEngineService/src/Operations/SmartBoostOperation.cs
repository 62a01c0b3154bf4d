/*
 * Keeps a quick boost controller and a graphics synchronization object on matching levels,
 * reacting to change events from either side. The constructor takes the controller, subscribes to
 * its LevelChanged, creates a QuickBoostGraphicsSynchronization, subscribes to that too, and sets
 * IsSupported only after all of these steps succeed. A controller change is mapped to a graphics
 * level and written only when it differs from what the graphics side reads. A graphics change is
 * mapped back and applied through SetLevel_RealTime or SetLevel. The mapping is not one to one:
 * three controller levels share Normal, and Normal maps back to EcoMode166.
 */
namespace EasyTuneEngineService.Operations
{
    using System;
    using Gigabyte.EasyTune.Common.Overclock.QuickBoost;

    internal class SmartBoostOperation : IDisposable
    {
        // Are we supported? 
        public bool IsSupported { get; protected set; }
        public bool IsDisposed { get; protected set; }
        /// <summary>
        /// Set from the constructor argument even when the controller reports no support; it is
        /// never disposed here because the caller supplies it.
        /// </summary>
        private IQuickBoostControlWrapper m_quickBoostMgr = null;
        /// <summary>
        /// Created and owned by this object; stays null when the controller is null or unsupported,
        /// which both handlers check before use.
        /// </summary>
        private QuickBoostGraphicsSynchronization m_graphicsSyncMgr = null;

        // Public methods
        public SmartBoostOperation(IQuickBoostControlWrapper oQuickBoostOperator)
        {
            this.IsSupported = false;

            // A null controller leaves both fields null and IsSupported false.
            if (oQuickBoostOperator == null) { return; }

            // Any exception while subscribing or creating the synchronization object leaves
            // IsSupported false; steps already done, such as the controller subscription, stay in
            // place.
            try
            {
                // Get the quick boost object
                this.m_quickBoostMgr = oQuickBoostOperator;

                // Check has quick boost
                if (!this.m_quickBoostMgr.IsSupported) { return; }

                // Catch changed event
                this.m_quickBoostMgr.LevelChanged += QuickBoostControlWrapper_LevelChanged;

                // Create graphics synchronization
                this.m_graphicsSyncMgr = new QuickBoostGraphicsSynchronization();
                this.m_graphicsSyncMgr.LevelChanged
                    += GraphicsSynchronization_LevelChanged;

                // Supported
                this.IsSupported = true;
            }
            catch
            {
                this.IsSupported = false;
            }
        }

        /// <summary>
        /// The finalizer passes false, so only IsDisposed is set and no handlers or managed objects
        /// are touched.
        /// </summary>
        ~SmartBoostOperation()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        // Protected methods
        protected virtual void Dispose(bool disposing)
        {
            if (this.IsDisposed) { return; }

            if (disposing)
            {
                /////////////////
                // Managed code

                // Quick boost
                if (this.m_quickBoostMgr != null)
                {
                    this.m_quickBoostMgr.LevelChanged -= this.QuickBoostControlWrapper_LevelChanged;
                }

                // Graphics
                if (this.m_graphicsSyncMgr != null)
                {
                    this.m_graphicsSyncMgr.LevelChanged -=
                        this.GraphicsSynchronization_LevelChanged;
                    // The handler is detached first, then the synchronization object this class
                    // created is disposed; the controller is left to its owner.
                    this.m_graphicsSyncMgr.Dispose();
                }
            }

            this.IsDisposed = true;
        }

        // Private methods
        private void QuickBoostControlWrapper_LevelChanged(
            object sender,
            QuickBoostLevelChangedEventArgs e)
        {
            QuickBoostGraphicsLevels nowLevel = 0;
            QuickBoostGraphicsLevels newLevel = 0;

            if (this.m_graphicsSyncMgr == null) { return; }

            // A disabled controller level changes nothing on the graphics side.
            if (e.NewLevel == QuickBoostLevels.Disable) { return; }
            // For example EcoMode166 maps to Normal; levels outside the listed cases map to
            // Undefined and are ignored below.
            switch (e.NewLevel)
            {
                case QuickBoostLevels.EcoModeBX:
                    {
                        newLevel = QuickBoostGraphicsLevels.Eco;
                        break;
                    }
                case QuickBoostLevels.EcoMode100:
                    {
                        newLevel = QuickBoostGraphicsLevels.Silent;
                        break;
                    }
                case QuickBoostLevels.EcoMode133:
                case QuickBoostLevels.EcoMode166:
                case QuickBoostLevels.EcoMode200:
                    {
                        newLevel = QuickBoostGraphicsLevels.Normal;
                        break;
                    }
                default:
                    {
                        newLevel = QuickBoostGraphicsLevels.Undefined;
                        break;
                    }
            }
            if (newLevel == QuickBoostGraphicsLevels.Undefined) { return; }

            // Force modify graphics card drvier
            // Avoid the graphics card cannot be recognized when double action of two drivers.
            this.m_graphicsSyncMgr.Read(out nowLevel);
            // Writing only when the levels differ skips a redundant driver write, e.g. the
            // controller moves to EcoMode200 while graphics already reads Normal.
            if (nowLevel == newLevel) { return; }
            if (this.m_graphicsSyncMgr != null) { this.m_graphicsSyncMgr.Write(newLevel); }
        }

        private void GraphicsSynchronization_LevelChanged(
            object sender,
            EventArgs e)
        {
            QuickBoostGraphicsSynchronization oGsObject = null;
            QuickBoostLevels nowLevel = 0;
            QuickBoostLevels newLevel = 0;
            QuickBoostGraphicsLevels graphicsLevel = 0;

            // Get graphics sychronization
            oGsObject = sender as QuickBoostGraphicsSynchronization;
            // Only events raised by a QuickBoostGraphicsSynchronization are handled, and the level
            // is read from the sender rather than the field.
            if (oGsObject == null) { return; }
            oGsObject.Read(out graphicsLevel);
            if (graphicsLevel == QuickBoostGraphicsLevels.Undefined) { return; }

            // Get graphine
            if (this.m_quickBoostMgr == null) { return; }
            nowLevel = this.m_quickBoostMgr.CurrentLevel;

            // Check is changed
            switch (graphicsLevel)
            {
                case QuickBoostGraphicsLevels.Eco:
                    {
                        // When the current level already matches, newLevel keeps its initial value
                        // 0 instead of being set.
                        if (nowLevel != QuickBoostLevels.EcoModeBX) { newLevel = QuickBoostLevels.EcoModeBX; }
                        break;
                    }
                case QuickBoostGraphicsLevels.Silent:
                    {
                        if (nowLevel != QuickBoostLevels.EcoMode100) { newLevel = QuickBoostLevels.EcoMode100; }
                        break;
                    }
                case QuickBoostGraphicsLevels.Normal:
                    {
                        // If the graphics side reports Normal while the controller is at
                        // EcoMode133 or EcoMode200, the controller is moved to EcoMode166.
                        if (nowLevel != QuickBoostLevels.EcoMode166) { newLevel = QuickBoostLevels.EcoMode166; }
                        break;
                    }
                default:
                    {
                        // Unknown graphics levels set Disable, which the next check treats as
                        // nothing to apply.
                        newLevel = QuickBoostLevels.Disable;
                        break;
                    }
            }
            if (newLevel == QuickBoostLevels.Disable) { return; }

            // The controller's RealTimeOverclock flag chooses which of the two setter methods
            // applies the new level.
            if (this.m_quickBoostMgr.RealTimeOverclock)
            {
                this.m_quickBoostMgr.SetLevel_RealTime(newLevel);
            }
            else
            {
                this.m_quickBoostMgr.SetLevel(newLevel);
            }
        }
    }
}
