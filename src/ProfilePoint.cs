namespace CyreTo.JCamNet
{
}
