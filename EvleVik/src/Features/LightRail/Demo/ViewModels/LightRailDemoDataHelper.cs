/*
 * Display states for the light-rail demo. Station states count the trains present (none, one or
 * many), and train states cover not being on a train, riding one, and a train about to stop.
 */
using Xamarin.Essentials;
using EvleVik.Helpers.Multilingual;
using SH.Shared.Transit.ObtenexLightRail;

namespace EvleVik.Features.LightRail.Demo.ViewModels
{
    public enum StationViewModelState
    {
        NoStation,
        NoTrainInTheStation,
        OneTrainInTheStation,
        ManyTrainsInTheStation,
    }

    public enum TrainViewModelState
    {
        NoTrain,
        InTheTrain,
        TrainIsGoingToStop,
    }
}
