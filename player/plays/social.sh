#!/usr/bin/env bash
# Two local users on one machine (Facebook and cloud stand-ins share their files):
# Ann logs in and wins level 1; Bob logs in and sees Ann on the map and in level 1's leaderboard.
set -e
cd "$(dirname "$0")/../.."
export FB_STORE=/tmp/social/facebook.json FIREBASE_STORE=/tmp/social/firebase.json
rm -rf /tmp/social
run() { dotnet run --project player -- --quiet --data "/tmp/social/$1"; }
printf 'wait 2\nclick Button_Connect\nwait 3\nclick Button_Play\nwait 4\nclick Button_Play\nwait 5\nclick Button_Skip\nwait 1\nclick Button_Continue\nwait 1\ntap 4 5\nwait 3\nclick Button_Continue\ntap 0 0\nwait 3\ntap 2 0\nwait 3\ntap 0 4\nwait 3\ntap 0 3\nwait 25\nscreen\nquit\n' \
  | FB_LOCAL_USER=1001 FB_LOCAL_USER_NAME="Ann Alpha" run ann
printf 'wait 2\nclick Button_Connect\nwait 3\nclick Button_Play\nwait 4\nscreen\nclick Button_X\nclick Button_Lives\nwait 1\nclick Button_AskFriends_Full\nwait 1\nscreen\nquit\n' \
  | FB_LOCAL_USER=1002 FB_LOCAL_USER_NAME="Bob Beta" run bob
