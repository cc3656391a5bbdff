/// <summary>
/// Pairs a load id with its path.
/// </summary>
public class LoadIds
{
    //id загрузки
    public string id;
    //путь загрузки
    public string path;
}
