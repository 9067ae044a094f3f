namespace Zenvitor.Media.FFMpeg
{
    /// <summary>
    /// Transition into an MV picture. The MV effect list keeps these as int keys and casts them
    /// back, so the order is part of the meaning.
    /// </summary>
    public enum ImageEffect
    {
        None,
        TransAccord,
        TransBubbles,
        TransCentral,
        TransCentralTurn,
        TransCrumple,
        TransDisco,
        TransDoor,
        TransDoorClose,
        TransFlipPage,
        TransFlipPageDown,
        TransFunnel,
        TransFunnelUp,
        TransMarbles,
        TransPeel,
        TransPeelDown,
        TransPush,
        TransRipple,
        TransRippleNW,
        TransScratch,
        TransScratchMerge,
        TransShuffle,
        TransSlantRollIn,
        TransSlideIn,
        TransSlideInSW,
        TransSwing,
        TransVenetianBlinds,
        TransVenetianBlindsHOR,
        TransVenetianBlindsCheq,
        TransVenetianBlindsDiam,
        TransWeave,
        TransWeaveHOR
    }
}
