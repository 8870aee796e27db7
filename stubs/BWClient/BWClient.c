/*
 * Stand-in for the vendor's BWClient.dll export pretx, which WelneFen calls before it opens the tax card
 * and which must answer 0. Here there is no client component to get ready, so it answers 0.
 */
int pretx(void)
{
    return 0;
}
