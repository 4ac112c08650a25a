/*
 * Declares an empty PanelStatsData class in the ui.profile namespace.
 */
using Match3Engine.Data;
using controls;
using services;
using ui.notifications;
using utils;

namespace ui.profile
{
    public class PanelStatsData
    {
        
    }
}
