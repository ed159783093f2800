namespace Autodesk.Electrical.Mechatronics
{
   public enum PerfMessageType
   {
      /// <summary>
      /// None is 0, so an unset message type reads as None.
      /// </summary>
      None,

      //! Background Process (Parsing/Build/Push-UI) of EMX import/refresh/share-sync operation.
      EMXBackgroundPerf,

      //! Foreground Process (Parsing/Build/Push-UI) of EMX import/refresh/share-sync operation.
      EMXForegroundPerf,

      //! Post Processing  after background operation completed.
      //! This may or may-not impact user expeirnce depending on where background
      //! and forground process are running in same stack.
      EMXPostBackgroundWorkPerf,

      //! Copy of Projen from ASync to Sync area.
      EMXAppCopyToPerf,

      //! Copy of project from Sync to ASync area.
      EMXAppCopyFromPerf,

      //! Electrical Central Drawing Load
      EMXUILoadingPerf,

      //! Time taken to flush the EDSDB cache to Sync Area
      EMXPDBFlushPerf,

      //! Time taken to perform CANCEL operation
      EMXBackgroundCancelPerf,
   }

   /// <summary>
   /// Successful is 0, so a default-initialized status reads as Successful.
   /// </summary>
   public enum EMXCommandReturnStatus
   {
      Successful = 0,
      Fail = 1,
      Cancel = 2
   };

   /// <summary>
   /// BySetting is 0, so an uninitialized running mode defers to the setting.
   /// </summary>
   public enum EMXCommandRunningMode
   {
      BySetting,
      ForceAsynchronous,
      ForceSynchronous
   }; 
}
