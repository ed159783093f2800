using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Autodesk.Electrical.Database
{
    /// <summary>
    /// Declares the GetX methods that are motivated by the business operations related to the Project store.
    /// These methods typically orchestrate multiple operations of the store access layer.
    /// </summary>

    internal interface IProjectStoreOps
    {
        /// <summary>
        /// Gets or sets the mode for operating against the project store.
        /// </summary>
        ProjectStoreOpMode OpMode { get; set; }

        /// <summary>
        /// Gets the list of occurrences of components in the design that are related to the same part (or symbol etc.)
        /// </summary>
        /// <param name="occType">Type of the OccTypeEnum.</param>
        /// <param name="compOccId">The comp occ id.</param>
        /// <param name="isPinInfoRequired">if set to <c>true</c> [is pin info required].</param>
        /// <param name="includeSelf">if set to <c>true</c> [include self].</param>
        /// <param name="attributeNames">The attribute names.</param>
        /// <returns>The collection of occurrences of components in the design that are related to the same part</returns>
        Collection<ComponentOcc> getRelatedComponentOccs ( Database.OccType occType, OccID compOccId, bool isPinInfoRequired, bool includeSelf = false, Collection<string> attributeNames = null );

        /// <summary>
        /// Gets the collection of terminal occurrences in the same strip.
        /// </summary>
        /// <param name="occType">Type of the OccTypeEnum.</param>
        /// <param name="termOccId">Database ID of the terminal.</param>
        /// <param name="includeSelf">if set to <c>true</c> [include self].</param>
        /// <returns>The collection of terminal occurrences in the same strip</returns>
        Collection<TerminalOcc> getTerminalOccsInSameStrip ( Database.OccType occType, OccID termOccId, bool includeSelf = false );

        /// <summary>
        /// Gets the terminal occurrences in the design that are for the same terminal
        /// </summary>
        /// <param name="occType">Type of the OccTypeEnum.</param>
        /// <param name="termOccId">Database ID of the terminal.</param>
        /// <param name="attributeNames">The attribute names.</param>
        /// <returns>The collection of terminal occurrences in the design that are for the same terminal.</returns>
        Collection<TerminalOcc> getTerminalOccsForSameTerminal ( OccType occType, OccID termOccId, Collection<string> attributeNames = null );

        /// <summary>
        /// Gets all the drawings in the project.
        /// </summary>
        /// <returns>The collection of all drawings in the project.</returns>
        Collection<Database.Drawing> getAllDrawings();

        /// <summary>
        /// Gets all the drawing names.
        /// </summary>
        /// <returns>The collection of names of all drawings in the project</returns>
        Dictionary<int, string> getAllDrawingNames();

        /// <summary>
        /// Gets all the component occurrences in the design of the specified drawing. 
        /// </summary>
        bool getComponentOccs ( DrawingID dwgId, Database.OccType occType, bool bIsPinInfoRequired, Collection<string> attributeNames, ref OrderedDictionary compOccs );

        /// <summary>
        /// Gets the connection details between component occurrences in the design.
        /// </summary>
        /// <param name="attributeNames">The attribute names.</param>
        /// <param name="conns">The conns.</param>
        bool getComponentOccConns ( Collection<string> attributeNames, ref Collection<CompOccConn> conns );

        /// <summary>
        /// Gets the properties of the project.
        /// </summary>
        /// <param name="propertyNames">The property names.</param>
        /// <returns>The property value in the value part of the dictionary indexed by the property name.</returns>
        OrderedDictionary getProjectProperties ( Collection<string> propertyNames );

        /// <summary>
        /// Gets the properties of the specified drawing.
        /// </summary>
        /// <param name="dwgId">The Database id of the drawing for which the properties are needed.</param>
        /// <param name="propertyNames">The property names.</param>
        /// <returns>The property value in the value part of the dictionary indexed by the property name.</returns>
        OrderedDictionary getDrawingProperties ( DrawingID dwgId, Collection<string> propertyNames );

        /// <summary>
        /// Sets up category evaluation from a catalog database file and an alternate catalog
        /// database file. It returns nothing, so the caller gets no success flag, unlike
        /// getComponentOccs and getComponentOccConns, which report through a bool.
        /// </summary>
        void initCategoryEvaluator ( string catalogDbFileName, string altCatalogDbFileName );

    }

}
