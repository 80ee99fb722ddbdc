namespace CYEUtils
{
}
