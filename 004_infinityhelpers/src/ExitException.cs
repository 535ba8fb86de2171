namespace infinity.helpers
{
}
