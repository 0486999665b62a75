/*
 * Handler the caller supplies to receive each log item the service sends.
 */
using NorleVio.DtExec.Classes;

namespace NorleVio.DtExec.ClientAgent
{
    public delegate void OnLogMessage(LogItem logItem);
}
