/// <summary>
/// A queued download, keyed by viewpoint, face, eye and lod.
/// </summary>
public class DownloadWait
{
    //id загрузки
    public string viewPointId;
    //lod
    public int lod;
    //хранения id грани
    public int face;
    //глаз
    public int eye;
    //id
    public int id;
    //индикатор хранения lod0
    public bool lod0Load;
    //индикатор хранения lod1
    public bool lod1Load;
}
