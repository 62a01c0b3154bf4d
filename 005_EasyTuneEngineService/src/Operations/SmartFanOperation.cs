/*
 * Attaches a SmartFanGraphicsSynchronization to a fan controller that reports support and listens
 * for its level changes. The constructor stores the controller, creates the synchronization object
 * and subscribes to it, setting IsSupported only after these steps succeed. The change handler
 * reads the reported level from the sender and returns early on Undefined or a missing controller;
 * it calls nothing on the controller. Dispose detaches the handler and disposes the
 * synchronization object, while the finalizer only marks the object disposed.
 */
namespace EasyTuneEngineService.Operations
{
    using System;
    using Gigabyte.EnvironmentControl.Common.CoolingDevice.Fan;

    internal class SmartFanOperation
    {
        // Are we supported? 
        public bool IsSupported { get; protected set; }
        public bool IsDisposed { get; protected set; }
        /// <summary>
        /// Passed in by the caller and never disposed here.
        /// </summary>
        private IFanControlWrapper m_fanMgr = null;
        /// <summary>
        /// Stays null unless the controller reports support and construction gets as far as
        /// creating it.
        /// </summary>
        private SmartFanGraphicsSynchronization m_graphicsSyncMgr = null;

        // Public methods
        public SmartFanOperation(IFanControlWrapper oFanOperator)
        {
            this.IsSupported = false;

            if (oFanOperator == null) { return; }

            // An exception while creating or subscribing leaves IsSupported false.
            try
            {
                // Get the fan object
                this.m_fanMgr = oFanOperator;

                // Check has smart fan
                if (!this.m_fanMgr.IsSupported) { return; }

                // Create graphics synchronization
                this.m_graphicsSyncMgr = new SmartFanGraphicsSynchronization();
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

        ~SmartFanOperation()
        {
            // Passing false skips the managed cleanup and only marks the object disposed.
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
            if (!this.IsDisposed)
            {
                if (disposing)
                {
                    /////////////////
                    // Managed code

                    // Graphics
                    if (this.m_graphicsSyncMgr != null)
                    {
                        this.m_graphicsSyncMgr.LevelChanged -=
                            this.GraphicsSynchronization_LevelChanged;
                        // Only the synchronization object created in the constructor is disposed;
                        // the fan controller is left alone.
                        this.m_graphicsSyncMgr.Dispose();
                    }
                }

                this.IsDisposed = true;
            }
        }

        // Private methods
        private void QuickBoostControlWrapper_LevelChanged(SmartFanLevels newLevel)
        {
            // Not used
        }

        private void GraphicsSynchronization_LevelChanged(
            object sender,
            System.EventArgs e)
        {
            SmartFanGraphicsSynchronization oGsObject = null;
            SmartFanLevels nowLevel = 0;
            SmartFanLevels newLevel = 0;
            SmartFanLevels graphicsLevel = 0;

            // Get graphics sychronization
            oGsObject = sender as SmartFanGraphicsSynchronization;
            // Events from any other sender type are ignored.
            if (oGsObject == null) { return; }
            oGsObject.Read(out graphicsLevel);
            if (graphicsLevel == SmartFanLevels.Undefined) { return; }

            // Get graphine
            if (this.m_fanMgr == null) { return; }

            nowLevel = SmartFanLevels.Undefined;
            newLevel = graphicsLevel;
        }
    }
}
