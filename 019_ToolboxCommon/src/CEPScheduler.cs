namespace ToolboxCommon
{
    /// <summary>
    /// Logs a change in the state of a tool's background work (started, stopped) as a CEP event
    /// that names the tool.
    /// </summary>
    public static class CEPScheduler
    {
        public static void changeState(string tool, string action, CEPDictionary details)
        {
            CEP.log(action, new CEPDictionary() { { "Tool", tool } }, details);
        }
    }
}
