namespace ConvertAudio
{
    /// <summary>
    /// One saved history entry. XmlSerializer writes these public properties as XML elements, so
    /// renaming one means older saved entries no longer fill it.
    /// </summary>
    [System.Serializable]
    public class ConversionFile
    {
        /// <summary>
        /// Gets or sets the value of the name of the file that has been converted
        /// </summary>    
        public string? AudioName { get; set; }

        /// <summary>
        /// Gets or sets the value of the path to the folder that contains the file
        /// </summary>
        public string? AudioPath { get; set; }


        /// <summary>
        /// Gets or sets the value of a value that specifies whether the file has any issues
        /// </summary>
        public bool IsInvalid { get; set; }

        /// <summary>
        /// Gets or sets the value of the converion status e.g. failed, cancelled or completed
        /// </summary>
        public string? ConvertStatus { get; set; }

        /// <summary>
        /// Gets or sets the value of a value that specifies whether the file is a multiple concatenated files
        /// </summary>
        public bool isMultiFiles { get; set; }
    }
}
