namespace WelroVex
{
}
