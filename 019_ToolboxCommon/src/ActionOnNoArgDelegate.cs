namespace ToolboxCommon
{
    public delegate void ActionOnNoArgDelegate();
}
