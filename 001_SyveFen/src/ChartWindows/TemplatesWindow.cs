namespace ChartWindows
{
    /// <summary>The owner NameEditWindow hands the confirmed name to.</summary>
    public interface TemplatesWindow
    {
        void RenameTemplate(string name);

        void CloneTemplate(string name);

        void AddTemplate(string name);
    }
}
