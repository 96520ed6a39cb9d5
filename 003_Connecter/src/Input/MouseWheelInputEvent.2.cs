namespace Connecter.Input
{
}
