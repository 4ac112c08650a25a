using Match3Engine.Constants;
using Match3Engine.Data;
using controls;
using Match3Engine.Services.outfits;
using ext;
using services;
using services.analytics;
using Stores;
using ui.notifications;
using utils;

namespace ui.profile
{
    public class PanelStatsData
    {
        
    }
}
