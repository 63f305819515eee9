namespace VisionSDK
{
    public class VisionDevice { }
}
