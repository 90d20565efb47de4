/*
 * Plain holder for a template file name, its description and whether it is selected.
 */
namespace ConfigurationManager.Model
{
    class SelectableName
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsSelected { get; set; }
    }
}
