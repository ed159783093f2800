/*
 * Terminal occurrences: a base type that carries a terminal number, a schematic variant bound to
 * one level of its Terminal, and a panel variant. The two variants fix the occurrence type to
 * SchematicTerminal or PanelTerminal.
 */
namespace Autodesk.Electrical.Database
{
    public class TerminalOcc : ComponentOcc
    {
        private string m_Number;
        /// <summary>
        /// 
        /// </summary>
        public TerminalOcc()
        {
        }
        /// <summary>
        /// The number can be given only here, because Number has no setter; the parameterless
        /// constructor leaves it null.
        /// </summary>
        public TerminalOcc(OccType type, OccID id, Component comp = null, string number = null)
            : base(type, id, comp)
        {
            m_Number = number;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual string Number { get { return m_Number; } }
    }

    public class TerminalSchOcc : TerminalOcc
    {
        /// <summary>
        /// -1 means no level, and the parameterless constructor keeps that value.
        /// </summary>
        int m_LevelIndex = -1;
        public TerminalSchOcc()
        {
        }
        public TerminalSchOcc(OccID id, Component comp, string number, int levelIndex)
            : base(OccType.SchematicTerminal, id, comp, number)
        {
            m_LevelIndex = levelIndex;
        }

        public TermLevel Level
        {
            get
            {
                Terminal terminal = this.Component as Terminal;
                // Looked up on each read through the Terminal indexer, so it is null when the
                // component is not a Terminal, the index is -1, or that level is absent.
                return (terminal != null && m_LevelIndex >= 0) ? terminal[m_LevelIndex] : null;
            }
        }

        public int LevelIndex { get { return m_LevelIndex; } }
    }

    public class TerminalPanelOcc : TerminalOcc
    {
        public TerminalPanelOcc()
        {
        }
        public TerminalPanelOcc(OccID id, Component comp, string number)
            : base(OccType.PanelTerminal, id, comp, number)
        {
        }
    }
}
