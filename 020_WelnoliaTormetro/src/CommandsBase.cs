/*
 * An empty base class that the command classes in this namespace derive from.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;


namespace Welnolia.Tormetro
{
    class CommandsBase
    {
    }
}
