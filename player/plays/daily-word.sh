#!/usr/bin/env bash
# The word of the day (issue 8), on fresh data folders under /tmp/daily:
# 1. level 5 (every level opened by five presses of Button_NewGame): taps over the board; after 4-8
#    moves a letter piece (`Le`) is fed, and clearing a neighbour collects it into Banner_Letters as
#    blank sprites Full_X (collected) / Empty_X (missing) (the schedule is random: most runs collect
#    one to three);
# 2. a word already complete (today's DailyWordDay and all DailyWordLetters in the prefs): winning
#    level 1 pays the reward in Panel_DailyFinish; then the stored day is moved back one, as after
#    midnight, and the developer screen shows the word started over (no letter collected);
# 3. the developer screen WordOfTheDayTest: the word, a letter collected from its button.
set -e
cd "$(dirname "$0")/../.."
run() { dotnet run --project player -- --quiet --data "/tmp/daily/$1"; }
rm -rf /tmp/daily && mkdir -p /tmp/daily/reward
{ printf 'wait 2\nclick Button_Play\nwait 4\nclick Button_X\nwait 1\n'
  for i in 1 2 3 4 5; do echo click Button_NewGame; done
  printf 'click Buttons_Levels_Lv5\nwait 1\nclick Button_Play\nwait 5\n'
  for p in 1 2; do for y in 0 1 2 3 4 5 6 7; do for x in 0 1 2 3 4 5 6 7; do printf 'tap %d %d\nwait 0.8\n' $(( (x + 3 * y) % 8 )) $y; done; echo screen; done; done
  printf 'quit\n'; } | run letters
day=$(( ( $(date -d "$(date +%F)" +%s) - $(date -d 2000-01-01 +%s) + 43200 ) / 86400 ))
printf 'i\tDailyWordDay\t%d\ni\tDailyWordLetters\t31\n' $day > /tmp/daily/reward/PlayerPrefs.txt
printf 'wait 2\nclick Button_Play\nwait 4\nclick Button_Play\nwait 8\ntap 4 5\nwait 1\nclick Button_Continue\ntap 0 0\nwait 1\ntap 0 0\nwait 1\ntap 2 0\nwait 1\ntap 2 1\nwait 1\ntap 5 1\nwait 1\ntap 5 2\nwait 1\ntap 0 0\nwait 35\nscreen\nclick Button_Continue\nwait 6\nscreen\nclick Button_Continue\nwait 3\nscreen\nquit\n' | run reward
sed -i "s/^i\tDailyWordDay\t.*/i\tDailyWordDay\t$((day - 1))/" /tmp/daily/reward/PlayerPrefs.txt
word=$(printf 'wait 2\nopen WordOfTheDayTest\nwait 0.5\nscreen\nquit\n' | run reward)
echo "$word"
first=$(echo "$word" | grep -m1 -o 'Word : [A-Z]' | cut -c8)
printf 'wait 2\nopen WordOfTheDayTest\nwait 0.5\nscreen\ngui Collect Letter %s\nwait 0.1\nscreen\nquit\n' "$first" | run devscreen
