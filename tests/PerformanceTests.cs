/*
 * Seeds performance history through the context's Pr_PerformanceHistoryCreate procedure. It then
 * checks how GetPerformanceStatistics groups totals by user, measure and period. Statistics are
 * requested either for one user with role 0, or for a role with user 0, over a date window.
 */
using System;
using System.Linq;
using Lannera.Afx.Services.Notifications;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class PerformanceTests
    {
        [Fact]
        public void StatisticsGroupByUserMeasureAndPeriod()
        {
            string agentName, supervisorName;
            long agent = Db.NewUser(out agentName, "Agent ");
            long supervisor = Db.NewUser(out supervisorName, "Supervisor ");
            // Puts the supervisor in role 3, so the role query below counts the supervisor's
            // single row and leaves out the agent.
            Db.Scalar("INSERT INTO Security.UserRoleMembers VALUES (@p0, 3)", supervisor);
            var performance = new PerformanceDatabase();
            performance.Context.Pr_PerformanceHistoryCreate(1, agent, 8, 1, agent);
            performance.Context.Pr_PerformanceHistoryCreate(1, agent, 8, 2, agent);
            performance.Context.Pr_PerformanceHistoryCreate(2, agent, 8, 2, agent);
            performance.Context.Pr_PerformanceHistoryCreate(1, supervisor, 8, 3, agent);
            DateTime today = DateTime.Today;

            // The agent has three rows today: two with first argument 1 and one with 2. Grouping
            // by day therefore gives totals 2 then 1, with Day set to today's day.
            var byDay = performance.GetPerformanceStatistics(agent, 0, "Day", today, today);
            // With Year grouping, Year is set and Month is null.
            var byYear = performance.GetPerformanceStatistics(agent, 0, "Year", today.AddDays(-1), today).Single(r => r.Measure == "Documents Uploaded");
            var byRole = performance.GetPerformanceStatistics(0, 3, "Month", today, today);

            Assert.Equal(new long?[] { 2, 1 }, byDay.Select(r => r.Total));
            Assert.Equal(today.Day, byDay[0].Day);
            Assert.Equal(today.Year, byYear.Year);
            Assert.Null(byYear.Month);
            Assert.Equal(1, byRole.Single(r => r.KnownAs == "Supervisor " + supervisorName).Total);
            Assert.DoesNotContain(byRole, r => r.KnownAs == "Agent " + agentName);
            // A window starting tomorrow contains none of today's rows, so the result is empty.
            Assert.Empty(performance.GetPerformanceStatistics(agent, 0, "Day", today.AddDays(1), today.AddDays(2)));
        }
    }
}
