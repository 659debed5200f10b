namespace Torridon_Updater_2
{
}
