namespace VELVITO.Library.Common
{
}
