/// <summary>
/// Download state for one face, eye and lod.
/// </summary>
public class DataSwitch
{
    //хранение данных
    public byte[] data;
    //индекс в кеше
    public int cachedIndex;
    //lod
    public int lod;
    //грани
    public int face;
    //глаз
    public int eye;
    //индикатора загрузки lod0
    public bool lod0Load;
    //индикатора загрузки lod1
    public bool lod1Load;
}
