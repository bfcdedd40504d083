/// <summary>
/// Plain holder of three public strings describing a port: port, name and caption.
/// </summary>
public class PortInfo
{
    public string port;
    public string name;
    public string caption;
}
